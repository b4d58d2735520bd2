/*
 * Each instance owns one server process and one temporary database file: the constructor starts
 * them and sets MainMod's connection globals, the helpers open connections through those globals,
 * and Dispose tears everything down. Anything that builds a connection string from MainMod after
 * construction therefore reaches this server.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace JalroMex.Tests
{
    /// <summary>
    /// Starts the stand-in SQL Server on a free port with a new database holding the schema and
    /// the sample data, and points MainMod's settings at it.
    /// </summary>
    public class Servidor : IDisposable
    {
        readonly Process processo;
        /// <summary>
        /// A GUID makes the file name unique to each instance, and Dispose deletes every file that
        /// starts with this name.
        /// </summary>
        readonly string db = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        public Servidor()
        {
            string raiz = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries to the first directory that contains db/schema.sql,
            // which is then treated as the repository root.
            while (!File.Exists(Path.Combine(raiz, "db", "schema.sql")))
                raiz = Path.GetDirectoryName(raiz.TrimEnd('/'));
            // Port 0 makes the OS assign a free port. The listener is stopped again so the child
            // process can bind to that port.
            TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            processo = Process.Start(new ProcessStartInfo("dotnet", string.Format(
                "\"{0}/stubs/SqlServer/bin/Release/net10.0/SqlServer.dll\" --port {1} --login pda --password pda2026 --db \"{2}\" \"{0}/db/schema.sql\" \"{0}/stubs/SqlServer/sample.sql\"",
                raiz, porta, db)) { UseShellExecute = false, RedirectStandardOutput = true });
            string linha;
            // Blocks until the server prints "ready". A null line means its output ended before
            // that, so the process has exited.
            while ((linha = processo.StandardOutput.ReadLine()) != "ready")
                if (linha == null)
                    throw new InvalidOperationException("the stand-in server did not start");
            MainMod.SQLServer = "127.0.0.1," + porta;
            MainMod.SQLLogin = "pda";
            MainMod.SQLPassword = "pda2026";
            MainMod.SQLDatabase = "eurogest01";
        }

        public SqlConnection Abre()
        {
            SqlConnection conn = new SqlConnection(MainMod.ConnStrDBSQL());
            conn.Open();
            return conn;
        }

        /// <summary>Runs one statement; pairs of arguments are a parameter name and its value.</summary>
        public object Valor(string sql, params object[] parametros)
        {
            using (SqlConnection conn = Abre())
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                // Arguments are read in pairs (name, value), so an odd count throws when it
                // reaches the missing value.
                for (int i = 0; i < parametros.Length; i += 2)
                    cmd.Parameters.AddWithValue((string)parametros[i], parametros[i + 1]);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>Loads the company and the user as the menu does.</summary>
        public void CarregaEmpresa()
        {
            // LoadConfiguracoesEmpresa is private on formMenu and returns whether the company was
            // loaded.
            using (formMenu menu = new formMenu())
                Assert.True((bool)Ajuda.Chama(menu, "LoadConfiguracoesEmpresa"));
        }

        public void Dispose()
        {
            // Pooled connections are closed before the process is killed.
            SqlConnection.ClearAllPools();
            processo.Kill();
            processo.WaitForExit();
            foreach (string f in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(db) + "*"))
                File.Delete(f);
        }
    }
}
