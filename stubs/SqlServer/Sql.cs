// Stand-in SQL Server for this project's tests and local runs: T-SQL to SQLite translation and the catalog helpers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStub
{
    class SqlErr : Exception
    {
        public int Number;
        public SqlErr(int number, string msg) : base(msg) { Number = number; }
        public static SqlErr From(Exception e) { return e as SqlErr ?? new SqlErr(50000, e.Message); }
    }

    class Proc
    {
        public string Name, Body;
        public List<string> Lits = new List<string>();
    }

    static class Sql
    {
        const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        static readonly Dictionary<string, Session> temps = new Dictionary<string, Session>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Proc> procs = new Dictionary<string, Proc>();
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static SqliteConnection Open()
        {
            var c = new SqliteConnection("Data Source=" + Server.DbFile + ";Pooling=False;Default Timeout=5");
            c.Open();
            Run(c, "PRAGMA busy_timeout=5000; PRAGMA synchronous=NORMAL;");
            return c;
        }

        public static void Run(SqliteConnection db, string sql)
        {
            using (var cmd = db.CreateCommand()) { cmd.CommandText = sql; cmd.ExecuteNonQuery(); }
        }

        // ---- values ----
        public static long ToLong(object v) { return v is double d ? (long)Math.Truncate(d) : Convert.ToInt64(v, Inv); }
        public static double ToDouble(object v) { return Convert.ToDouble(v, Inv); }
        public static string ToText(object v) { return v is IFormattable f ? f.ToString(null, Inv) : v.ToString(); }

        // ---- text handling: literals become \u0001n\u0002 placeholders, [x] becomes "x", comments go ----
        public static string Mask(string s, List<string> lits)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\'')
                {
                    // A doubled '' inside a literal splits it in two placeholders that unmask back to the same text.
                    int j = s.IndexOf('\'', i + 1);
                    lits.Add(s.Substring(i, j - i + 1));
                    sb.Append('\u0001').Append(lits.Count - 1).Append('\u0002');
                    i = j;
                }
                else if (c == '[')
                {
                    int j = s.IndexOf(']', i + 1);
                    sb.Append('"').Append(s, i + 1, j - i - 1).Append('"');
                    i = j;
                }
                else if (c == '-' && i + 1 < s.Length && s[i + 1] == '-') { while (i + 1 < s.Length && s[i + 1] != '\n') i++; }
                else sb.Append(c);
            }
            return sb.ToString();
        }
        public static string Unmask(string t, List<string> lits)
        {
            return Regex.Replace(t, "\u0001(\\d+)\u0002", m => lits[int.Parse(m.Groups[1].Value)]);
        }

        // Splits a masked batch into statements: one per line, except that a line break inside
        // parentheses (a CREATE TABLE's column list) does not end one.
        public static List<string> Split(string t)
        {
            // A statement that continues over several lines outside parentheses becomes separate
            // statements here, whereas SQL Server ignores line breaks within a batch.
            var res = new List<string>(); int depth = 0, start = 0;
            for (int i = 0; i <= t.Length; i++)
            {
                if (i < t.Length && t[i] == '(') depth++;
                else if (i < t.Length && t[i] == ')') depth--;
                else if (i == t.Length || (t[i] == '\n' && depth == 0))
                {
                    string st = t.Substring(start, i - start).Trim();
                    if (st != "") res.Add(st);
                    start = i + 1;
                }
            }
            return res;
        }

        // Rewrites one masked statement from T-SQL to SQLite.
        public static string Translate(string t)
        {
            // Table hints are removed and have no effect here, unlike SQL Server, where NOLOCK
            // reads uncommitted rows and UPDLOCK takes update locks.
            t = Regex.Replace(t, @"\bwith\s*\(\s*(nolock|updlock)\s*\)", " ", I);
            t = Regex.Replace(t, @"\bisnull\s*\(", "ifnull(", I);
            t = Regex.Replace(t, @"\bgetdate\s*\(\s*\)", "datetime('now','localtime')", I);
            t = Regex.Replace(t, @"@\w+", m => m.Value.ToLowerInvariant());
            if (Regex.IsMatch(t, @"^\s*create\s+table\b", I))
            {
                t = Regex.Replace(t, @"\bint\s+identity\s*\(\s*1\s*,\s*1\s*\)\s+not\s+null\s+primary\s+key\b", "INTEGER PRIMARY KEY AUTOINCREMENT", I);
                t = Regex.Replace(t, @"\b(varchar\s*\(\s*\d+\s*\)|text\b)", "$1 COLLATE NOCASE", I);
            }
            return t;
        }

        // ---- global temporary tables (##name), kept in memory per owning session ----
        public static void CreateTemp(Session s, string name)
        {
            lock (temps)
            {
                if (temps.ContainsKey(name)) throw new SqlErr(2714, "There is already an object named '" + name + "' in the database.");
                temps[name] = s;
            }
        }
        public static void DropTempTables(Session s)
        {
            lock (temps) foreach (var k in temps.Where(kv => kv.Value == s).Select(kv => kv.Key).ToList()) temps.Remove(k);
        }

        // ---- stored procedures, kept in the database file so that a restart on it still has them ----
        public static void LoadCatalog(SqliteConnection db)
        {
            Run(db, "CREATE TABLE IF NOT EXISTS __sqlserver_procedures (name TEXT PRIMARY KEY, source TEXT)");
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = "SELECT source FROM __sqlserver_procedures";
                using (var r = cmd.ExecuteReader()) while (r.Read()) { var p = ParseProc(r.GetString(0)); procs[p.Name] = p; }
            }
        }

        // CREATE PROCEDURE name @a type, ... AS BEGIN statement END
        static Proc ParseProc(string src)
        {
            var p = new Proc();
            // Only the AS BEGIN ... END form is matched; a body without BEGIN and END, which SQL
            // Server accepts, leaves Name and Body empty here.
            var m = Regex.Match(Mask(src, p.Lits), @"^\s*create\s+proc(edure)?\s+(\w+).*?\bas\s+begin\b(.*)\bend\s*$", I);
            p.Name = m.Groups[2].Value.ToLowerInvariant();
            p.Body = m.Groups[3].Value.Trim();
            return p;
        }
        /// <summary>
        /// A second definition under the same name silently replaces the stored one through INSERT
        /// OR REPLACE, whereas SQL Server rejects CREATE PROCEDURE for an existing name with error
        /// 2714.
        /// </summary>
        public static void DefineProc(SqliteConnection db, string src)
        {
            var p = ParseProc(src);
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = "INSERT OR REPLACE INTO __sqlserver_procedures (name, source) VALUES (@n, @s)";
                cmd.Parameters.AddWithValue("@n", p.Name); cmd.Parameters.AddWithValue("@s", src);
                cmd.ExecuteNonQuery();
            }
            procs[p.Name] = p;
        }
        public static Proc FindProc(string name) { return procs.TryGetValue(name, out Proc p) ? p : null; }

        // Loads a .sql file: batches separated by lines holding only GO.
        public static void LoadFile(Session loader, string path)
        {
            foreach (var b in Regex.Split(File.ReadAllText(path), @"^[ \t]*go[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (b.Trim() == "") continue;
                try { new Exec(loader, new TdsWriter(), false).Batch(b); }
                catch (Exception e) { throw new Exception(path + ": " + e.Message + "\n" + b.Trim(), e); }
            }
        }
    }
}
