// Stand-in SQL Server for this project's tests and local runs: runs batches, procedures and result sets on SQLite.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStub
{
    class Exec
    {
        const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        readonly Session S;
        readonly TdsWriter W;
        readonly int doneToken;
        public Dictionary<string, object> Vars = new Dictionary<string, object>();
        public int ReturnStatus;
        bool returned;
        List<string> lits = new List<string>();

        public Exec(Session s, TdsWriter w, bool inProc) { S = s; W = w; doneToken = inProc ? 0xFF : 0xFD; }

        public void Batch(string sql)
        {
            lits = new List<string>();
            string t = Sql.Mask(sql, lits);
            if (Regex.IsMatch(t, @"^\s*(create|alter)\s+(or\s+alter\s+)?proc(edure)?\b", I))
            {
                Sql.DefineProc(S.Db, sql);
                W.Done(doneToken, 1, 0, 0);
                return;
            }
            foreach (var st in Sql.Split(t)) { if (returned) break; Statement(st); }
        }

        public void CallProc(string name, List<RpcParam> ps)
        {
            var p = Sql.FindProc(name);
            if (p == null) throw new SqlErr(2812, "Could not find stored procedure '" + name + "'.");
            lits = p.Lits;
            foreach (var d in p.Params) Vars[d.Name] = d.Default == null ? null : Coerce(Eval(Sql.Translate(d.Default)), d.Type, d.Args);
            for (int i = 0; i < ps.Count; i++)
            {
                var rp = ps[i];
                int k = rp.Name == "" ? i : p.Params.FindIndex(d => d.Name == rp.Name.ToLowerInvariant());
                if (k < 0 || k >= p.Params.Count)
                    throw new SqlErr(8145, (rp.Name == "" ? "Too many arguments" : rp.Name) + " is not a parameter for procedure " + p.Name + ".");
                var d = p.Params[k];
                if (rp.Name == "") rp.Name = d.Name;
                Vars[d.Name] = Coerce(rp.Value, d.Type, d.Args);
            }
            foreach (var st in Sql.Split(p.Body)) { if (returned) break; Statement(st); }
        }

        static object Coerce(object v, string type, string args)
        {
            if (v == null) return null;
            if (type == "int" || type == "bigint" || type == "smallint" || type == "tinyint" || type == "bit") return Sql.ToLong(v);
            if (type == "money" || type == "smallmoney" || type == "float" || type == "real" || type == "decimal" || type == "numeric") return Sql.ToDouble(v);
            if (type.EndsWith("char") || type == "text" || type == "ntext" || type == "sysname")
            {
                string s = v is string str ? str : Sql.ToText(v);
                var n = Regex.Match(args, @"\d+");
                if (n.Success && s.Length > int.Parse(n.Value)) s = s.Substring(0, int.Parse(n.Value));
                return s;
            }
            return v;
        }

        void Statement(string st)
        {
            string low = st.Trim().ToLowerInvariant();
            string w1 = Regex.Match(low, @"^\w+").Value;
            if (Regex.IsMatch(low, @"^set\s+(nocount|ansi_\w+|quoted_identifier|identity_insert|arithabort|concat_null_yields_null|xact_abort|dateformat|language|datefirst|transaction|lock_timeout|implicit_transactions|numeric_roundabort|textsize|deadlock_priority|rowcount|no_browsetable|fmtonly|statistics)\b")
                || w1 == "use" || w1 == "print" || w1 == "go") return;
            if (Regex.IsMatch(low, @"^begin\s+tran(saction)?\b")) { S.BeginTx(W); W.Done(doneToken, 1, 0, 0); return; }
            if (Regex.IsMatch(low, @"^(commit|rollback)(\s+(tran|transaction|work)\b.*)?$"))
            {
                if (w1 == "rollback" || S.InTx) S.EndTx(W, w1 == "commit");
                W.Done(doneToken, 1, 0, 0); return;
            }
            if (Regex.IsMatch(low, @"^(create|alter)\s+(or\s+alter\s+)?proc(edure)?\b")) throw new SqlErr(111, "'CREATE/ALTER PROCEDURE' must be the first statement in a query batch.");
            var dp = Regex.Match(st, @"^\s*drop\s+proc(edure)?\s+(if\s+exists\s+)?(\S+)\s*$", I);
            if (dp.Success)
            {
                try { Sql.DropProc(S.Db, dp.Groups[3].Value); } catch (SqlErr) { if (!dp.Groups[2].Success) throw; }
                W.Done(doneToken, 1, 0, 0); return;
            }
            var tt = Regex.Match(st, @"^\s*(create|drop)\s+table\s+(if\s+exists\s+)?(?:""(##[^""]+)""|(##[\w#$]+))", I);
            if (tt.Success)
            {
                string name = tt.Groups[3].Success ? tt.Groups[3].Value : tt.Groups[4].Value;
                if (tt.Groups[1].Value.ToLowerInvariant() == "create") Sql.CreateTemp(S, name);
                else try { Sql.DropTemp(name); } catch (SqlErr) { if (!tt.Groups[2].Success) throw; }
                W.Done(doneToken, 1, 0, 0); return;
            }
            if (w1 == "exec" || w1 == "execute" || w1 == "if" || w1 == "while" || w1 == "merge")
                throw new SqlErr(50000, "This stand-in SQL Server does not support " + w1.ToUpperInvariant() + " statements.");

            string t = Sql.Translate(st);
            if (w1 == "return")
            {
                string e = t.Trim().Substring(6).Trim();
                ReturnStatus = e == "" ? 0 : (int)Sql.ToLong(Eval(e));
                returned = true; return;
            }
            if (w1 == "declare")
            {
                foreach (var item in Sql.SplitTop(Regex.Replace(t.Trim(), @"^declare\s+", "", I), ','))
                {
                    var m = Regex.Match(item.Trim(), @"^(@\w+)\s+(?:as\s+)?\w+\s*(\([^)]*\))?\s*(?:=\s*(.*))?$", I);
                    if (!m.Success) throw new SqlErr(102, "Incorrect syntax near '" + item.Trim() + "'.");
                    Vars[m.Groups[1].Value] = m.Groups[3].Success ? Eval(m.Groups[3].Value) : null;
                }
                return;
            }
            var set = Regex.Match(t, @"^\s*set\s+(@\w+)\s*=\s*(.*)$", I);
            if (set.Success) { Vars[set.Groups[1].Value] = Eval(set.Groups[2].Value); return; }
            var sa = Regex.Match(t, @"^\s*select\s+(?=@\w+\s*=[^=])", I);
            if (sa.Success) { SelectAssign(t.Substring(sa.Length)); return; }

            using (var cmd = Command(t))
            using (var r = cmd.ExecuteReader())
            {
                if (r.FieldCount > 0) { ResultSet(r); return; }
                int cur = w1 == "insert" ? 0xC3 : w1 == "update" ? 0xC5 : w1 == "delete" ? 0xC4 : 0;
                W.Done(doneToken, cur != 0 ? 0x11 : 0x01, cur, cur != 0 ? Math.Max(0, r.RecordsAffected) : 0);
            }
            if (w1 == "create" || w1 == "alter" || w1 == "drop") Sql.RefreshIdentity(S.Db);
        }

        // SELECT @a = expr, @b = expr FROM ... : runs SELECT expr, expr FROM ... and assigns from the last row.
        void SelectAssign(string list)
        {
            int depth = 0, end = list.Length;
            for (int i = 0; i < list.Length && end == list.Length; i++)
            {
                if (list[i] == '(') depth++; else if (list[i] == ')') depth--;
                else if (depth == 0 && (i == 0 || !char.IsLetterOrDigit(list[i - 1])) && Regex.IsMatch(list.Substring(i), @"^(from|where|group|order|having|union)\b", I)) end = i;
            }
            var names = new List<string>(); var exprs = new List<string>();
            foreach (var item in Sql.SplitTop(list.Substring(0, end), ','))
            {
                var m = Regex.Match(item.Trim(), @"^(@\w+)\s*=\s*(.*)$", I);
                if (!m.Success) throw new SqlErr(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
                names.Add(m.Groups[1].Value); exprs.Add(m.Groups[2].Value);
            }
            var rows = Query("select " + string.Join(", ", exprs) + " " + list.Substring(end));
            if (rows.Count > 0) for (int i = 0; i < names.Count; i++) Vars[names[i]] = rows[rows.Count - 1][i];
            W.Done(doneToken, 0x11, 0xC1, rows.Count);
        }

        object Eval(string expr)
        {
            var rows = Query("select " + expr);
            return rows.Count > 0 ? rows[0][0] : null;
        }

        List<object[]> Query(string t)
        {
            var rows = new List<object[]>();
            using (var cmd = Command(t))
            using (var r = cmd.ExecuteReader())
                while (r.Read())
                {
                    var row = new object[r.FieldCount];
                    for (int i = 0; i < row.Length; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                    rows.Add(row);
                }
            return rows;
        }

        SqliteCommand Command(string t)
        {
            var cmd = S.Db.CreateCommand();
            cmd.CommandText = Sql.Unmask(t, lits);
            foreach (string name in Regex.Matches(t, @"@\w+").Select(m => m.Value).Distinct())
            {
                if (!Vars.TryGetValue(name, out object v)) { cmd.Dispose(); throw new SqlErr(137, "Must declare the scalar variable \"" + name + "\"."); }
                cmd.Parameters.AddWithValue(name, v ?? DBNull.Value);
            }
            return cmd;
        }

        // Column kinds: 1 int, 2 bigint, 3 float, 4 bit, 5 datetime, 6 nvarchar, 7 varbinary(max)
        static int DeclKind(string decl, string col, Func<string> origin)
        {
            if (decl == null || decl == "REAL" || decl == "TEXT" || decl == "BLOB") return 0;
            if (decl == "INTEGER")
            {
                var it = Sql.IdentityType(col);
                if (it == "?" && origin != null) it = Sql.IdentityType(origin());
                return it == "int" ? 1 : it == "bigint" ? 2 : 0;
            }
            string d = Regex.Match(decl.ToLowerInvariant(), @"^\s*(\w+)").Groups[1].Value;
            switch (d)
            {
                case "int": case "integer": case "smallint": case "tinyint": return 1;
                case "bigint": return 2;
                case "money": case "smallmoney": case "float": case "real": case "numeric": case "decimal": case "double": return 3;
                case "bit": return 4;
                case "datetime": case "smalldatetime": case "date": case "datetime2": return 5;
                case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "sysname": case "uniqueidentifier": return 6;
                case "binary": case "varbinary": case "image": return 7;
            }
            return 0;
        }

        void ResultSet(SqliteDataReader r)
        {
            int n = r.FieldCount;
            var decl = new string[n]; var rows = new List<object[]>();
            string Decl(int i) { try { return r.GetDataTypeName(i); } catch { return null; } }
            while (r.Read())
            {
                if (rows.Count == 0) for (int i = 0; i < n; i++) decl[i] = Decl(i);
                var row = new object[n];
                for (int i = 0; i < n; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                rows.Add(row);
            }
            if (rows.Count == 0) for (int i = 0; i < n; i++) decl[i] = Decl(i);
            var kind = new int[n]; var max = new bool[n]; System.Data.DataTable schema = null;
            for (int i = 0; i < n; i++)
            {
                kind[i] = DeclKind(decl[i], r.GetName(i), () =>
                {
                    schema = schema ?? r.GetSchemaTable();
                    return schema.Rows[i]["BaseTableName"] + "." + schema.Rows[i]["BaseColumnName"];
                });
                if (kind[i] == 0)
                {
                    var vals = rows.Select(x => x[i]).Where(v => v != null).ToList();
                    kind[i] = vals.Any(v => v is string) || vals.Count == 0 ? 6 : vals.Any(v => v is byte[]) ? 7 : vals.Any(v => v is double) ? 3
                        : vals.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? 1 : 2;
                }
                max[i] = kind[i] == 6 && rows.Any(x => x[i] != null && Sql.ToText(x[i]).Length > 4000);
            }
            W.B(0x81); W.U16(n);
            for (int i = 0; i < n; i++)
            {
                W.I32(0); W.U16(1);
                switch (kind[i])
                {
                    case 1: W.B(0x26); W.B(4); break;
                    case 2: W.B(0x26); W.B(8); break;
                    case 3: W.B(0x6D); W.B(8); break;
                    case 4: W.B(0x68); W.B(1); break;
                    case 5: W.B(0x6F); W.B(8); break;
                    case 6: W.B(0xE7); W.U16(max[i] ? 0xFFFF : 8000); W.Bytes(TdsWriter.Collation); break;
                    case 7: W.B(0xA5); W.U16(0xFFFF); break;
                }
                W.BVarChar(r.GetName(i));
            }
            foreach (var row in rows)
            {
                W.B(0xD1);
                for (int i = 0; i < n; i++)
                {
                    object v = row[i];
                    switch (kind[i])
                    {
                        case 1: W.Value(0x26, 4, 0, v); break;
                        case 2: W.Value(0x26, 8, 0, v); break;
                        case 3: W.Value(0x6D, 8, 0, v); break;
                        case 4: W.Value(0x68, 1, 0, v); break;
                        case 5: W.Value(0x6F, 8, 0, v); break;
                        case 6: W.Value(0xE7, max[i] ? 0xFFFF : 8000, 0, v); break;
                        case 7: if (v == null) W.I64(-1); else W.Plp(v is byte[] b ? b : Encoding.UTF8.GetBytes(Sql.ToText(v))); break;
                    }
                }
            }
            W.Done(doneToken, 0x11, 0xC1, rows.Count);
        }
    }
}
