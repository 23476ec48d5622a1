// Stand-in for the Kactus back end: a small WCF server of the contract IKGnMseriWCF that answers
// every call from what it is sent, over one in-memory SQLite database shared by all sessions.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.ServiceModel;
using System.Threading;
using KGnMseriBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KGnMseriWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KGnMseriWCF : IKGnMseriWCF
    {
        private static readonly SqliteConnection Db = Open();
        private string user;
        private string company;

        public static void Main(string[] args)
        {
            ServiceHost host = Start(int.Parse(args[0]));
            Console.WriteLine(host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Start(int port)
        {
            ServiceHost host = new ServiceHost(typeof(KGnMseriWCF));
            host.AddServiceEndpoint(typeof(IKGnMseriWCF), new NetTcpBinding(), "net.tcp://localhost:" + port + "/KGnMseriWCF");
            host.Open();
            return host;
        }

        private static SqliteConnection Open()
        {
            SqliteConnection db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            new SqliteCommand("create table SALIDAS (PROGRAMA text, USUARIO text, EMPRESA text, FECHA datetime);" +
                "create table PROGRAMAS (CODIGO text primary key, RUTA text);" +
                "create table RMT (ID integer primary key, VALORES text)", db).ExecuteNonQuery();
            return db;
        }

        // sql with values[first..] bound to @p1, @p2, ...
        private static SqliteCommand Command(string sql, object[] values, int first)
        {
            SqliteCommand cmd = new SqliteCommand(sql, Db);
            for (int i = first; values != null && i < values.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + (i - first + 1), values[i] ?? DBNull.Value);
            }
            return cmd;
        }

        private static string Packet(string name, SqliteCommand cmd, int count, out int rows)
        {
            DataTable table = new DataTable(name);
            using (IDataReader reader = cmd.ExecuteReader())
            {
                table.Load(reader);
            }
            while (count >= 0 && table.Rows.Count > count)
            {
                table.Rows.RemoveAt(count);
            }
            rows = table.Rows.Count;
            StringWriter packet = new StringWriter();
            table.WriteXml(packet, XmlWriteMode.WriteSchema);
            return packet.ToString();
        }

        private static string[] Columns(string table)
        {
            using (IDataReader reader = new SqliteCommand("select * from " + table + " limit 0", Db).ExecuteReader())
            {
                string[] names = new string[reader.FieldCount];
                for (int i = 0; i < names.Length; i++)
                {
                    names[i] = reader.GetName(i);
                }
                return names;
            }
        }

        private void LoggedIn()
        {
            if (user == null)
            {
                throw new FaultException("Debe iniciar sesion con ProgramLogin");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = null;
            if (string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave vacios";
                return 1;
            }
            user = (string) pDataIN[0];
            pDataOUT = new object[] { user };
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedIn();
            pDataOUT = null;
            pStError = null;
            lock (Db)
            {
                try
                {
                    using (IDataReader reader = Command((string) pDataIN[0], pDataIN, 1).ExecuteReader())
                    {
                        List<object> rows = new List<object>();
                        while (reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(Array.ConvertAll(row, v => v is DBNull ? null : v));
                        }
                        pDataOUT = reader.FieldCount > 0 ? rows.ToArray() : new object[] { reader.RecordsAffected };
                    }
                    return 0;
                }
                catch (SqliteException e)
                {
                    pStError = e.Message;
                    return 1;
                }
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            LoggedIn();
            lock (Db)
            {
                return Packet(ProviderName, Command(CommandText == "" ? "select * from " + ProviderName : CommandText, Params, 0), Count, out RecsOut);
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            LoggedIn();
            DataTable table = new DataTable();
            table.ReadXml(new StringReader((string) Delta));
            string[] names = new string[table.Columns.Count];
            string[] values = new string[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = table.Columns[i].ColumnName;
                values[i] = "@p" + (i + 1);
            }
            string sql = "insert into " + ProviderName + " (" + string.Join(", ", names) + ") values (" + string.Join(", ", values) + ")";
            List<string> errors = new List<string>();
            ErrorCount = 0;
            lock (Db)
            {
                foreach (DataRow row in table.Rows)
                {
                    try
                    {
                        Command(sql, row.ItemArray, 0).ExecuteNonQuery();
                    }
                    catch (SqliteException e)
                    {
                        errors.Add(e.Message);
                        if (++ErrorCount > MaxErrors && MaxErrors >= 0)
                        {
                            break;
                        }
                    }
                }
            }
            return errors.Count == 0 ? null : string.Join(Environment.NewLine, errors);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            LoggedIn();
            lock (Db)
            {
                Params = Command(CommandText, Params == null ? null : new object[] { Params }, 0).ExecuteNonQuery();
            }
        }

        public object AS_GetProviderNames()
        {
            LoggedIn();
            List<string> names = new List<string>();
            lock (Db)
            {
                using (IDataReader reader = new SqliteCommand("select name from sqlite_master where type = 'table' order by name", Db).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        names.Add(reader.GetString(0));
                    }
                }
            }
            return string.Join(",", names);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            LoggedIn();
            lock (Db)
            {
                return string.Join(",", Columns(ProviderName));
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            LoggedIn();
            lock (Db)
            {
                string sql = "select * from " + ProviderName + " where " + Columns(ProviderName)[0] + " = @p1";
                int rows;
                return Packet(ProviderName, Command(sql, new object[] { Row }, 0), -1, out rows);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            LoggedIn();
            if ((string) Data[0] == "")
            {
                return null;
            }
            lock (Db)
            {
                object value = Command((string) Data[0], Data, 1).ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        public DateTime BuscarFechaServidor()
        {
            LoggedIn();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedIn();
            company = (string) pDataIN[0];
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            LoggedIn();
            lock (Db)
            {
                Command("insert into SALIDAS values (@p1, @p2, @p3, @p4)", new object[] { pStCodProg, user, company, DateTime.Now }, 0).ExecuteNonQuery();
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = new object[pArrPrograma.Length];
            lock (Db)
            {
                for (int i = 0; i < pArrPrograma.Length; i++)
                {
                    pDataOUT[i] = Command("select RUTA from PROGRAMAS where CODIGO = @p1", new object[] { pArrPrograma[i] }, 0).ExecuteScalar() as string ?? "";
                }
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedIn();
            lock (Db)
            {
                return Convert.ToInt32(Command("insert into RMT (VALORES) values (@p1); select last_insert_rowid()", new object[] { string.Join(";", pDataIN) }, 0).ExecuteScalar());
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }
    }
}
