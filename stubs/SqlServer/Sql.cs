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

        public static SqlErr From(Exception e)
        {
            if (e is SqlErr se) return se;
            if (!(e is SqliteException sq)) return new SqlErr(50000, e.Message);
            string m = sq.Message, raw = m;
            var mm = Regex.Match(m, @"'(.*)'\.?$", RegexOptions.Singleline);
            if (mm.Success) raw = mm.Groups[1].Value;
            Match g;
            if ((g = Regex.Match(raw, @"no such table: (\S+)")).Success) return new SqlErr(208, "Invalid object name '" + g.Groups[1].Value + "'. [SQLite: " + raw + "]");
            if ((g = Regex.Match(raw, @"no such column: (\S+)")).Success) return new SqlErr(207, "Invalid column name '" + g.Groups[1].Value + "'. [SQLite: " + raw + "]");
            if (raw.Contains("UNIQUE constraint failed")) return new SqlErr(2627, "Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key. [SQLite: " + raw + "]");
            if (raw.Contains("NOT NULL constraint failed")) return new SqlErr(515, "Cannot insert the value NULL into a column that does not allow nulls. [SQLite: " + raw + "]");
            if (raw.Contains("locked") || raw.Contains("busy")) return new SqlErr(1222, "Lock request time out period exceeded. [SQLite: " + raw + "]");
            if (raw.Contains("syntax error")) return new SqlErr(102, "Incorrect syntax. [SQLite: " + raw + "]");
            return new SqlErr(50000, "[SQLite: " + raw + "]");
        }
    }

    class Proc
    {
        public string Name, Body;
        public List<string> Lits = new List<string>();
        public List<(string Name, string Type, string Args, string Default, bool Output)> Params = new List<(string, string, string, string, bool)>();
    }

    static class Sql
    {
        const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        static readonly Dictionary<string, Session> temps = new Dictionary<string, Session>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Proc> procs = new Dictionary<string, Proc>();
        static Dictionary<string, string> identity = new Dictionary<string, string>();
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
        public static long ToLong(object v)
        {
            switch (v)
            {
                case long l: return l;
                case double d: return (long)Math.Truncate(d);
                case bool b: return b ? 1 : 0;
                case string s:
                    if (long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out long x)) return x;
                    if (double.TryParse(s.Trim(), NumberStyles.Float, Inv, out double y)) return (long)Math.Truncate(y);
                    return 0;
                default: return v == null ? 0 : Convert.ToInt64(v, Inv);
            }
        }
        public static double ToDouble(object v)
        {
            switch (v)
            {
                case double d: return d;
                case long l: return l;
                case string s: return double.TryParse(s.Trim(), NumberStyles.Float, Inv, out double y) ? y : 0;
                default: return v == null ? 0 : Convert.ToDouble(v, Inv);
            }
        }
        public static string ToText(object v)
        {
            if (v is byte[] b) return "0x" + Convert.ToHexString(b);
            return v is IFormattable f ? f.ToString(null, Inv) : v?.ToString() ?? "";
        }
        public static DateTime? ToDate(object v)
        {
            if (!(v is string s)) return null;
            if (s.Trim() == "") return new DateTime(1900, 1, 1);
            string[] fmts = { "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd", "yyyyMMdd", "yyyyMMdd HH:mm:ss", "dd/MM/yyyy", "dd/MM/yyyy HH:mm:ss", "dd-MM-yyyy" };
            if (DateTime.TryParseExact(s.Trim(), fmts, Inv, DateTimeStyles.None, out DateTime d)) return d;
            return DateTime.TryParse(s, Inv, DateTimeStyles.None, out d) ? d : (DateTime?)null;
        }
        public static string DateText(DateTime d) { return d.ToString(d.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", Inv); }

        public static string ProcName(string n)
        {
            n = n.Replace("[", "").Replace("]", "").Replace("\"", "").Trim();
            int i = n.LastIndexOf('.');
            return (i >= 0 ? n.Substring(i + 1) : n).ToLowerInvariant();
        }

        // ---- text handling: literals become \u0001n\u0002 placeholders, [x] becomes "x", comments go ----
        public static string Mask(string s, List<string> lits)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i], n = i + 1 < s.Length ? s[i + 1] : '\0';
                if (c == '\'')
                {
                    int j = i + 1;
                    while (j < s.Length && !(s[j] == '\'' && (j + 1 >= s.Length || s[j + 1] != '\''))) j += s[j] == '\'' ? 2 : 1;
                    if (sb.Length > 0 && (sb[sb.Length - 1] | 0x20) == 'n' && (sb.Length == 1 || !IsWord(sb[sb.Length - 2]))) sb.Length--;
                    lits.Add(s.Substring(i, Math.Min(j + 1, s.Length) - i));
                    sb.Append('\u0001').Append(lits.Count - 1).Append('\u0002');
                    i = j;
                }
                else if (c == '[')
                {
                    var id = new StringBuilder(); int j = i + 1;
                    for (; j < s.Length; j++) { if (s[j] == ']') { if (j + 1 < s.Length && s[j + 1] == ']') { id.Append(']'); j++; } else break; } else id.Append(s[j]); }
                    sb.Append('"').Append(id.ToString().Replace("\"", "\"\"")).Append('"');
                    i = j;
                }
                else if (c == '"')
                {
                    int j = s.IndexOf('"', i + 1); if (j < 0) j = s.Length - 1;
                    sb.Append(s, i, j - i + 1); i = j;
                }
                else if (c == '-' && n == '-') { while (i + 1 < s.Length && s[i + 1] != '\n') i++; }
                else if (c == '/' && n == '*') { int j = s.IndexOf("*/", i + 2); i = j < 0 ? s.Length : j + 1; sb.Append(' '); }
                else sb.Append(c);
            }
            return sb.ToString();
        }
        public static string Unmask(string t, List<string> lits)
        {
            return Regex.Replace(t, "\u0001(\\d+)\u0002", m => lits[int.Parse(m.Groups[1].Value)]);
        }
        static bool IsWord(char c) { return char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$'; }

        static readonly HashSet<string> starters = new HashSet<string> { "insert", "update", "delete", "create", "drop", "alter", "set", "declare", "print",
            "exec", "execute", "truncate", "use", "return", "begin", "commit", "rollback", "select", "if", "while" };
        static readonly HashSet<string> joiners = new HashSet<string> { "union", "all", "as", "except", "intersect", "exists", "in", "not", "and", "or",
            "then", "else", "when" };

        // Splits a masked batch into statements: at ';' and where a new line starts with a statement keyword.
        public static List<string> Split(string t)
        {
            var res = new List<string>(); var cur = new StringBuilder(); int depth = 0; bool lineStart = true;
            void Flush() { if (cur.ToString().Trim().Length > 0) res.Add(cur.ToString().Trim()); cur.Clear(); }
            for (int i = 0; i < t.Length; i++)
            {
                char c = t[i];
                if (c == '(') depth++; else if (c == ')') depth--;
                if (c == ';' && depth <= 0) { Flush(); lineStart = false; continue; }
                if (c == '\n') { lineStart = true; cur.Append(c); continue; }
                if (lineStart && !char.IsWhiteSpace(c))
                {
                    lineStart = false;
                    var w = Regex.Match(t.Substring(i, Math.Min(30, t.Length - i)), @"^\w+").Value.ToLowerInvariant();
                    if (depth <= 0 && starters.Contains(w) && StartsHere(cur.ToString().Trim().ToLowerInvariant(), w)) Flush();
                }
                cur.Append(c);
            }
            Flush();
            return res;
        }
        static bool StartsHere(string prev, string w)
        {
            if (prev == "" || prev.EndsWith("(") || prev.EndsWith(",")) return false;
            string first = Regex.Match(prev, @"^\w+").Value, last = Regex.Match(prev, @"(\w+)$").Value;
            if (joiners.Contains(last)) return false;
            if (w == "select" && first == "insert" && !Regex.IsMatch(prev, @"\b(values|select)\b")) return false;
            if (w == "set" && first == "update") return false;
            if (w == "select" && first == "create" && Regex.IsMatch(prev, @"^create\s+view\b") && !prev.Contains("select")) return false;
            return true;
        }

        public static List<string> SplitTop(string t, char sep)
        {
            var res = new List<string>(); int depth = 0, start = 0;
            for (int i = 0; i < t.Length; i++)
            {
                if (t[i] == '(') depth++; else if (t[i] == ')') depth--;
                else if (t[i] == sep && depth == 0) { res.Add(t.Substring(start, i - start)); start = i + 1; }
            }
            res.Add(t.Substring(start));
            return res;
        }

        // Rewrites one masked statement from T-SQL to SQLite.
        public static string Translate(string t)
        {
            t = Regex.Replace(t, @"\bwith\s*\(\s*(nolock|readuncommitted|rowlock|updlock|holdlock|readpast|tablock|tablockx|xlock|paglock|readcommitted|serializable|repeatableread|nowait)(\s*,\s*\w+)*\s*\)", " ", I);
            t = Regex.Replace(t, @"\(\s*nolock\s*\)", " ", I);
            t = Regex.Replace(t, @"\bisnull\s*\(", "ifnull(", I);
            t = Regex.Replace(t, @"\bgetdate\s*\(\s*\)", "datetime('now','localtime')", I);
            t = Regex.Replace(t, @"\blen\s*\(", "length(", I);
            t = Regex.Replace(t, @"@@identity\b|\bscope_identity\s*\(\s*\)", "last_insert_rowid()", I);
            t = Regex.Replace(t, @"@@rowcount\b", "changes()", I);
            t = Regex.Replace(t, @"(\bdbo\b|""dbo"")\s*\.\s*(?=[\w""])", "", I);
            t = Regex.Replace(t, @"@\w+", m => m.Value.ToLowerInvariant());
            t = Regex.Replace(t, @"^\s*truncate\s+table\s+", "delete from ", I);
            var top = Regex.Match(t, @"^\s*select\s+(distinct\s+)?top\s*\(?\s*(\d+)\s*\)?\s+", I);
            if (top.Success) t = "select " + top.Groups[1].Value + t.Substring(top.Length) + " limit " + top.Groups[2].Value;
            if (Regex.IsMatch(t, @"^\s*create\s+table\b", I)) t = CreateTable(t);
            else if (Regex.IsMatch(t, @"^\s*alter\s+table\b", I))
            {
                var m = Regex.Match(t, @"^(\s*alter\s+table\s+\S+\s+add\s+)(column\s+)?(.*)$", I);
                if (m.Success) t = m.Groups[1].Value + Column(m.Groups[3].Value);
            }
            else if (Regex.IsMatch(t, @"^\s*create\s+(unique\s+)?((non)?clustered\s+)?index\b", I))
            {
                t = Regex.Replace(t, @"\b(non)?clustered\b", "", I);
                t = Regex.Replace(t, @"\)\s*(include\s*\([^)]*\))?\s*(with\s*\([^)]*\))?\s*(on\s+""?primary""?)?\s*$", ")", I);
            }
            return t;
        }

        static string CreateTable(string t)
        {
            int open = t.IndexOf('('), depth = 0, close = -1;
            if (open < 0) return t;
            for (int i = open; i < t.Length && close < 0; i++) { if (t[i] == '(') depth++; else if (t[i] == ')' && --depth == 0) close = i; }
            if (close < 0) return t;
            var items = SplitTop(t.Substring(open + 1, close - open - 1), ',');
            bool ident = false;
            for (int k = 0; k < items.Count; k++)
            {
                string it = items[k].Trim();
                string w = Regex.Match(it, @"^\w+").Value.ToLowerInvariant();
                if (w == "constraint" || w == "primary" || w == "unique" || w == "foreign" || w == "check" || w == "index")
                {
                    it = Regex.Replace(it, @"\b(non)?clustered\b", "", I);
                    it = Regex.Replace(it, @"\bwith\s*\([^)]*\)|\bon\s+""?primary""?", "", I);
                    items[k] = it;
                }
                else
                {
                    if (Regex.IsMatch(it, @"\bidentity\b", I)) ident = true;
                    items[k] = Column(it);
                }
            }
            if (ident)
                for (int k = 0; k < items.Count; k++)
                    if (!items[k].Contains("AUTOINCREMENT")) items[k] = Regex.Replace(items[k], @"\bprimary\s+key\b", "UNIQUE", I);
            return t.Substring(0, open) + "(" + string.Join(", ", items) + ")";
        }

        static string Column(string it)
        {
            var m = Regex.Match(it.Trim(), @"^(""[^""]*""|[\w#@$]+)\s+""?(\w+)""?\s*(\([^)]*\))?(.*)$", I);
            if (!m.Success) return it;
            string name = m.Groups[1].Value, type = m.Groups[2].Value, args = m.Groups[3].Value, rest = m.Groups[4].Value;
            string lt = type.ToLowerInvariant();
            if (Regex.IsMatch(rest, @"\bidentity\b", I))
                return name + " INTEGER /*" + lt + "*/ PRIMARY KEY AUTOINCREMENT";
            if (Regex.IsMatch(args, @"max", I)) args = "";
            rest = Regex.Replace(rest, @"\bcollate\s+\w+|\b(non)?clustered\b|\browguidcol\b", "", I);
            rest = Regex.Replace(rest, @"\bdefault\s+(?!\()(\w+\s*\((?:[^()]|\([^()]*\))*\))", "DEFAULT ($1)", I);
            bool text = lt == "char" || lt == "varchar" || lt == "nchar" || lt == "nvarchar" || lt == "text" || lt == "ntext" || lt == "sysname";
            return name + " " + type + args + (text ? " COLLATE NOCASE" : "") + (rest.Trim() == "" ? "" : " " + rest.Trim());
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
        public static void DropTemp(string name)
        {
            lock (temps)
                if (!temps.Remove(name)) throw new SqlErr(3701, "Cannot drop the table '" + name + "', because it does not exist or you do not have permission.");
        }
        public static void DropTempTables(Session s)
        {
            lock (temps) foreach (var k in temps.Where(kv => kv.Value == s).Select(kv => kv.Key).ToList()) temps.Remove(k);
        }

        // ---- stored procedures and identity column types, kept in the database file ----
        public static void LoadCatalog(SqliteConnection db)
        {
            Run(db, "CREATE TABLE IF NOT EXISTS __sqlserver_procedures (name TEXT PRIMARY KEY, source TEXT)");
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = "SELECT source FROM __sqlserver_procedures";
                using (var r = cmd.ExecuteReader()) while (r.Read()) { var p = ParseProc(r.GetString(0)); lock (procs) procs[p.Name] = p; }
            }
            RefreshIdentity(db);
        }

        public static void RefreshIdentity(SqliteConnection db)
        {
            var map = new Dictionary<string, string>();
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = "SELECT sql FROM sqlite_master WHERE type='table' AND sql LIKE '%AUTOINCREMENT%'";
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        string table = Regex.Match(r.GetString(0), @"^\s*create\s+table\s+""?([^""\s(]+)", RegexOptions.IgnoreCase).Groups[1].Value.ToLowerInvariant();
                        foreach (Match m in Regex.Matches(r.GetString(0), @"""?([\w#$]+)""?\s+INTEGER\s*/\*(\w+)\*/"))
                        {
                            string k = m.Groups[1].Value.ToLowerInvariant(), v = m.Groups[2].Value;
                            map[k] = map.TryGetValue(k, out string old) && old != v ? "?" : v;
                            map[table + "." + k] = v;
                        }
                    }
            }
            identity = map;
        }
        public static string IdentityType(string col) { return identity.TryGetValue(col.ToLowerInvariant(), out string v) ? v : null; }

        public static Proc ParseProc(string src)
        {
            var p = new Proc();
            string t = Mask(src, p.Lits);
            var m = Regex.Match(t, @"^\s*(create|alter)\s+(or\s+alter\s+)?proc(edure)?\s+(""[^""]+""(\.""[^""]+"")?|[\w.#""]+)", I);
            if (!m.Success) throw new SqlErr(102, "Incorrect syntax near CREATE PROCEDURE.");
            p.Name = ProcName(m.Groups[4].Value);
            string rest = t.Substring(m.Length);
            var asm = Regex.Match(rest, @"(?<![@\w])as\b", I);
            if (!asm.Success) throw new SqlErr(156, "Incorrect syntax: AS expected in CREATE PROCEDURE " + p.Name + ".");
            string head = Regex.Replace(rest.Substring(0, asm.Index), @"\bwith\s+\w+(\s*,\s*\w+)*\s*$", "", I).Trim();
            if (head.StartsWith("(") && head.EndsWith(")")) head = head.Substring(1, head.Length - 2);
            foreach (var item in SplitTop(head, ','))
            {
                if (item.Trim() == "") continue;
                var pm = Regex.Match(item.Trim(), @"^(@\w+)\s+(?:as\s+)?(\w+)\s*(\([^)]*\))?\s*(?:=\s*(.*?))?\s*(\bout(put)?\b)?\s*(\breadonly\b)?$", I);
                if (!pm.Success) throw new SqlErr(102, "Incorrect syntax in parameter '" + item.Trim() + "' of " + p.Name + ".");
                p.Params.Add((pm.Groups[1].Value.ToLowerInvariant(), pm.Groups[2].Value.ToLowerInvariant(), pm.Groups[3].Value,
                    pm.Groups[4].Success && pm.Groups[4].Value != "" ? pm.Groups[4].Value : null, pm.Groups[5].Success));
            }
            string body = rest.Substring(asm.Index + 2).Trim().TrimEnd(';', ' ', '\r', '\n', '\t');
            var be = Regex.Match(body, @"^begin\b(.*)\bend$", I);
            if (be.Success) body = be.Groups[1].Value;
            p.Body = body;
            return p;
        }
        public static void DefineProc(SqliteConnection db, string src)
        {
            var p = ParseProc(src);
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = "INSERT OR REPLACE INTO __sqlserver_procedures (name, source) VALUES (@n, @s)";
                cmd.Parameters.AddWithValue("@n", p.Name); cmd.Parameters.AddWithValue("@s", src);
                cmd.ExecuteNonQuery();
            }
            lock (procs) procs[p.Name] = p;
        }
        public static void DropProc(SqliteConnection db, string name)
        {
            name = ProcName(name);
            lock (procs) if (!procs.Remove(name)) throw new SqlErr(3701, "Cannot drop the procedure '" + name + "', because it does not exist or you do not have permission.");
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM __sqlserver_procedures WHERE name=@n";
                cmd.Parameters.AddWithValue("@n", name); cmd.ExecuteNonQuery();
            }
        }
        public static Proc FindProc(string name) { lock (procs) return procs.TryGetValue(name, out Proc p) ? p : null; }

        // Loads a .sql file: batches separated by lines holding only GO.
        public static void LoadFile(Session loader, string path)
        {
            var batches = Regex.Split(File.ReadAllText(path), @"^[ \t]*go[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            int n = 0;
            foreach (var b in batches)
            {
                n++;
                if (b.Trim() == "") continue;
                try { new Exec(loader, new TdsWriter(), false).Batch(b); }
                catch (Exception e) { throw new Exception(path + ", batch " + n + ": " + SqlErr.From(e).Message + "\n" + b.Trim(), e); }
            }
        }
    }
}
