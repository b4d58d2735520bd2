// Stand-in SQL Server for this project's tests and local runs: command line, database setup and the TCP listener.
// Usage: SqlServer --port PORT --login LOGIN --password PASSWORD --db FILE.db [file.sql ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStub
{
    static class Server
    {
        public static string Login, Password, DbFile;
        static int nextSpid = 51;

        static int Main(string[] args)
        {
            int port = 0;
            var files = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                if (a == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
                else if (a == "--login" && i + 1 < args.Length) Login = args[++i];
                else if (a == "--password" && i + 1 < args.Length) Password = args[++i];
                else if (a == "--db" && i + 1 < args.Length) DbFile = Path.GetFullPath(args[++i]);
                else files.Add(a);
            }
            if (port <= 0 || Login == null || Password == null || DbFile == null)
            {
                Console.Error.WriteLine("usage: SqlServer --port PORT --login LOGIN --password PASSWORD --db FILE.db [file.sql ...]");
                return 2;
            }

            // The .sql files are loaded only into a new database; an existing one is used as it is.
            bool create = !File.Exists(DbFile);
            try
            {
                var loader = new Session(null, 1);
                Sql.Run(loader.Db, "PRAGMA journal_mode=WAL");
                Sql.LoadCatalog(loader.Db);
                if (create)
                {
                    Sql.Run(loader.Db, "BEGIN");
                    foreach (var f in files) Sql.LoadFile(loader, f);
                    Sql.Run(loader.Db, "COMMIT");
                }
                loader.Db.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("SqlServer: cannot set up " + DbFile + ": " + e.Message);
                if (create) foreach (var suffix in new[] { "", "-wal", "-shm" }) try { File.Delete(DbFile + suffix); } catch { }
                return 1;
            }

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("ready");
            Console.Out.Flush();
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                var s = new Session(client, Interlocked.Increment(ref nextSpid));
                new Thread(s.Run) { IsBackground = true }.Start();
            }
        }
    }
}
