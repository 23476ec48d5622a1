/*
 * Each test instance starts the WCF test server on a freshly chosen loopback port, logs a KGnMseri
 * client in and checks that results, error codes and server faults come back through it. Restart
 * closes and reopens the host on the same port, which ends every session. The server's SQLite
 * database is a static in-memory connection, so tables outlive restarts and are shared by all
 * tests in the process. That is why each test creates tables under its own names.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KGnMseriBD.Tests
{
    // Each test drives KGnMseri as the Delphi client does, against the stand-in back end hosted on a free loopback port.
    public class KGnMseriTests : IDisposable
    {
        private readonly int port;
        private ServiceHost host;

        public KGnMseriTests()
        {
            // Binding to port 0 lets the OS choose a free port. The listener is stopped so the
            // service host can bind that port itself.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            host = KGnMseriWCF.KGnMseriWCF.Start(port);
        }

        public void Dispose()
        {
            host.Close();
        }

        private void Restart()
        {
            host.Close();
            host = KGnMseriWCF.KGnMseriWCF.Start(port);
        }

        private KGnMseri Connect()
        {
            KGnMseri k = new KGnMseri();
            k.Set_Appserver("localhost:" + port, "KGnMseriWCF");
            object data;
            string error;
            // Connect asserts the login, because every other server method faults until
            // ProgramLogin has set the session's user.
            Assert.Equal(0, k.ProgramLogin(new object[] { "ana", "clave" }, out data, out error));
            return k;
        }

        private static object[][] Sql(KGnMseri k, params object[] input)
        {
            object data;
            string error;
            Assert.Equal(0, k.EjecutarSQL(input, out data, out error));
            // Rows that are not arrays, such as the single affected-row count the server returns
            // for a statement without columns, become null through the as cast.
            return Array.ConvertAll((object[]) data, row => row as object[]);
        }

        [Fact]
        public void ProgramLoginOpensTheSession()
        {
            KGnMseri k = new KGnMseri();
            k.Set_Appserver("localhost:" + port, "KGnMseriWCF");
            object data;
            string error;
            Assert.Equal(1, k.ProgramLogin(new object[] { "ana", "" }, out data, out error));
            Assert.Equal("Usuario o clave vacios", error);
            Assert.Equal(0, k.ProgramLogin(new object[] { "ana", "clave" }, out data, out error));
            Assert.Equal(new object[] { "ana" }, data);
            Restart();
            // After a restart, the same client gets code 1 and a non-empty error instead of a new
            // session.
            Assert.Equal(1, k.ProgramLogin(new object[] { "ana", "clave" }, out data, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void ProviderDataIsRead()
        {
            KGnMseri k = Connect();
            Sql(k, "create table LEER (ID integer primary key, NOMBRE text)");
            Sql(k, "insert into LEER values (1, 'uno'), (2, 'dos')");
            Assert.Contains("LEER", ((string) k.AS_GetProviderNames()).Split(','));
            object owner = null;
            Assert.Equal("ID,NOMBRE", k.AS_GetParams("LEER", ref owner));
            int recs;
            object param = DBNull.Value;
            string packet = (string) k.AS_GetRecords("LEER", -1, out recs, 0, "", ref param, ref owner);
            Assert.Equal(2, recs);
            Assert.Contains("<NOMBRE>dos</NOMBRE>", packet);
            // The DBNull.Value sent as param is expected back as an empty string.
            Assert.Equal("", param);
            param = 2;
            packet = (string) k.AS_GetRecords("LEER", -1, out recs, 0, "select * from LEER where ID = @p1", ref param, ref owner);
            Assert.Equal(1, recs);
            Assert.Contains("<NOMBRE>dos</NOMBRE>", packet);
            param = new object[] { 1, "dos" };
            // With two parameters, @p1 = 1 matches row 1 and @p2 = 'dos' matches row 2. A Count of
            // 1 trims the two rows to one, so recs is 1.
            k.AS_GetRecords("LEER", 1, out recs, 0, "select * from LEER where ID = @p1 or NOMBRE = @p2", ref param, ref owner);
            Assert.Equal(1, recs);
            // The server matches a row request on the table's first column, ID, so 1 selects
            // 'uno'.
            Assert.Contains("<NOMBRE>uno</NOMBRE>", (string) k.AS_RowRequest("LEER", 1, 0, ref owner));
            // The first element is the SQL and the rest bind from @p1 on, so 2 yields the scalar
            // 'dos'.
            Assert.Equal("dos", k.AS_DataRequest("LEER", new object[] { "select NOMBRE from LEER where ID = @p1", 2 }));
            Assert.Null(k.AS_DataRequest("LEER", DBNull.Value));
        }

        [Fact]
        public void ProviderDataIsWritten()
        {
            KGnMseri k = Connect();
            Sql(k, "create table ORIGEN (ID integer primary key, NOMBRE text)");
            Sql(k, "create table DESTINO (ID integer primary key, NOMBRE text)");
            Sql(k, "insert into ORIGEN values (1, 'uno'), (2, 'dos')");
            object owner = null;
            object param = DBNull.Value;
            int recs, errors;
            object packet = k.AS_GetRecords("ORIGEN", -1, out recs, 0, "", ref param, ref owner);
            // The XML packet read from ORIGEN is inserted row by row into DESTINO. No errors is
            // expected back as DBNull.Value.
            Assert.Equal(DBNull.Value, k.AS_ApplyUpdates("DESTINO", packet, -1, out errors, ref owner));
            Assert.Equal(0, errors);
            Sql(k, "delete from DESTINO where ID = 2");
            // Row 1 still exists, so it fails UNIQUE. With MaxErrors 0 the server stops after that
            // first error (1 > 0), so row 2 is never inserted and the count stays 1.
            Assert.Contains("UNIQUE", (string) k.AS_ApplyUpdates("DESTINO", packet, 0, out errors, ref owner));
            Assert.Equal(1, errors);
            Assert.Equal(1L, Sql(k, "select count(*) from DESTINO")[0][0]);
            // A negative MaxErrors never stops the loop, so row 1 fails again while row 2 is
            // inserted, giving one error.
            k.AS_ApplyUpdates("DESTINO", packet, -1, out errors, ref owner);
            Assert.Equal(1, errors);
            param = "uno";
            k.AS_Execute("DESTINO", "update DESTINO set NOMBRE = 'otro' where NOMBRE <> @p1", ref param, ref owner);
            // Only row 2 ('dos') differs from 'uno', so one row changes and that count comes back
            // in param.
            Assert.Equal(1, param);
            Assert.Equal("otro", Sql(k, "select NOMBRE from DESTINO where ID = 2")[0][0]);
        }

        [Fact]
        public void KactusCallsReachTheServer()
        {
            KGnMseri k = Connect();
            object data;
            string error;
            Assert.Equal(1, k.EjecutarSQL(new object[] { "select * from NO_EXISTE" }, out data, out error));
            // The SQLite error message names the missing table.
            Assert.Contains("NO_EXISTE", error);
            // Generic echoes its input and returns the input's length.
            Assert.Equal(2, k.Generic(new object[] { "a", 1 }, out data));
            Assert.Equal(new object[] { "a", 1 }, data);
            Assert.InRange(k.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            k.AsignaEmpresa(new object[] { "EMP1" });
            k.ActualizarSalidas("NOM001");
            // The SALIDAS row holds the user from the login and the company set by AsignaEmpresa.
            Assert.Equal(new object[] { "ana", "EMP1" }, Sql(k, "select USUARIO, EMPRESA from SALIDAS where PROGRAMA = @p1", "NOM001")[0]);
            Sql(k, "insert into PROGRAMAS values ('NOM001', 'C:\\Kactus\\NOM001.exe')");
            k.BuscarPathProgramaArreglo(new object[] { "NOM001", "NADA" }, "", "", "", out data);
            // A code with no PROGRAMAS row gives an empty string.
            Assert.Equal(new object[] { "C:\\Kactus\\NOM001.exe", "" }, data);
            int id = k.GenerarRMT(new object[] { "a", 2 });
            // GenerarRMT joins the values with ';' and returns the new row's ID.
            Assert.Equal("a;2", Sql(k, "select VALORES from RMT where ID = @p1", id)[0][0]);
        }

        [Fact]
        public void DroppedSessionIsReopened()
        {
            KGnMseri k = Connect();
            Sql(k, "create table REINICIO (ID integer)");
            Sql(k, "insert into REINICIO values (1)");
            object owner = null;
            object param = DBNull.Value;
            int n;
            Restart();
            object packet = k.AS_GetRecords("REINICIO", -1, out n, 0, "", ref param, ref owner);
            // A read after a restart still returns the row written before it.
            Assert.Equal(1, n);
            // Under Mono the dropped session shows as a timeout, after which a write is not sent again.
            Restart();
            Assert.Throws<COMException>(() => k.AS_ApplyUpdates("REINICIO", packet, -1, out n, ref owner));
            // The failed write inserted nothing.
            Assert.Equal(1L, Sql(k, "select count(*) from REINICIO")[0][0]);
            Restart();
            Assert.Throws<COMException>(() => Sql(k, "insert into REINICIO values (2)"));
            // After the failed SQL, the next write succeeds, raising the count to 2.
            Assert.Equal(DBNull.Value, k.AS_ApplyUpdates("REINICIO", packet, -1, out n, ref owner));
            Assert.Equal(2L, Sql(k, "select count(*) from REINICIO")[0][0]);
        }

        [Fact]
        public void ServerFaultBecomesComException()
        {
            KGnMseri k = new KGnMseri();
            k.Set_Appserver("localhost:" + port, "KGnMseriWCF");
            // A server fault reaches the caller as a COMException carrying the fault's message.
            Assert.Equal("Debe iniciar sesion con ProgramLogin", Assert.Throws<COMException>(() => k.AS_GetProviderNames()).Message);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            KGnMseri k = Connect();
            k.Dispose();
            // A call after Dispose throws a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => k.BuscarFechaServidor()).Message);
        }
    }
}
