/*
 * Logs in to a KGnMseri server named on the command line, prints the server's date, runs each
 * extra argument as SQL, then lists the provider names and fetches every provider's records. Any
 * failed login stops the program with exit code 1, while a failed SQL statement only prints its
 * error and moves on.
 */
using System;
using KGnMseriBD;

namespace Client
{
    // Does the Delphi host's part: Client <host:port> <service> <user> <password> [sql ...]
    public static class Program
    {
        public static int Main(string[] args)
        {
            KGnMseri server = new KGnMseri();
            server.Set_Appserver(args[0], args[1]);
            object data;
            string error;
            // The user and password go in as a two-element object array. A nonzero result means
            // failure, with the message in error.
            int login = server.ProgramLogin(new object[] { args[2], args[3] }, out data, out error);
            Console.WriteLine("ProgramLogin: " + login);
            if (login != 0)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            // SQL statements start at args[4], because the first four arguments are host:port,
            // service, user and password.
            for (int i = 4; i < args.Length; i++)
            {
                Console.WriteLine("EjecutarSQL: " + args[i]);
                if (server.EjecutarSQL(new object[] { args[i] }, out data, out error) != 0)
                {
                    Console.WriteLine(error);
                    continue;
                }
                foreach (object row in (object[]) data)
                {
                    // Rows that are arrays are joined with " | ", and any other row value is
                    // printed as it is.
                    Console.WriteLine(row is object[] ? string.Join(" | ", (object[]) row) : row);
                }
            }
            string names = (string) server.AS_GetProviderNames();
            Console.WriteLine("AS_GetProviderNames: " + names);
            // The provider names come back as one comma-separated string, and each piece is
            // fetched on its own.
            foreach (string name in names.Split(','))
            {
                int recs;
                object param = DBNull.Value;
                object owner = null;
                // param starts as DBNull.Value and owner as null. Both are passed by ref, and recs
                // receives the record count printed below.
                object packet = server.AS_GetRecords(name, -1, out recs, 0, "", ref param, ref owner);
                Console.WriteLine("AS_GetRecords " + name + ": " + recs);
                Console.WriteLine(packet);
            }
            server.Dispose();
            return 0;
        }
    }
}
