// Stand-in SQL Server for this project's tests and local runs: runs batches, procedures and result sets on SQLite.
using System;
using System.Collections.Generic;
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
        // Parameters by lower-case name; every statement gets them all and SQLite ignores those it does not use.
        public Dictionary<string, object> Vars = new Dictionary<string, object>();
        List<string> lits = new List<string>();

        public Exec(Session s, TdsWriter w, bool inProc) { S = s; W = w; doneToken = inProc ? 0xFF : 0xFD; }

        public void Batch(string sql)
        {
            string t = Sql.Mask(sql, lits);
            if (Regex.IsMatch(t, @"^\s*create\s+proc(edure)?\b", I))
            {
                Sql.DefineProc(S.Db, sql);
                W.Done(doneToken, 1, 0, 0);
                return;
            }
            foreach (var st in Sql.Split(t)) Statement(st);
        }

        public void CallProc(string name)
        {
            var p = Sql.FindProc(name) ?? throw new SqlErr(50000, "Could not find stored procedure '" + name + "'.");
            lits = p.Lits;
            Statement(p.Body);
        }

        void Statement(string st)
        {
            var temp = Regex.Match(st, @"^\s*create\s+table\s+""(##[^""]+)""", I);
            if (temp.Success)
            {
                Sql.CreateTemp(S, temp.Groups[1].Value);
                W.Done(doneToken, 1, 0, 0);
                return;
            }

            string t = Sql.Translate(st);
            // A procedure's SELECT @out = expr FROM ...: runs SELECT expr FROM ... and keeps the value.
            var sa = Regex.Match(t, @"^\s*select\s+(@\w+)\s*=\s*(.*?)\s+(from\b.*)$", I);
            if (sa.Success)
            {
                object v;
                using (var cmd = Command("select " + sa.Groups[2].Value + " " + sa.Groups[3].Value)) v = cmd.ExecuteScalar();
                if (v != null) Vars[sa.Groups[1].Value] = v is DBNull ? null : v;
                W.Done(doneToken, 0x11, 0xC1, v == null ? 0 : 1);
                return;
            }

            string verb = Regex.Match(t.Trim().ToLowerInvariant(), @"^\w+").Value;
            using (var cmd = Command(t))
            using (var r = cmd.ExecuteReader())
            {
                if (r.FieldCount > 0) { ResultSet(r); return; }
                int curCmd = verb == "insert" ? 0xC3 : verb == "update" ? 0xC5 : verb == "delete" ? 0xC4 : 0;
                W.Done(doneToken, curCmd != 0 ? 0x11 : 0x01, curCmd, curCmd != 0 ? r.RecordsAffected : 0);
            }
        }

        SqliteCommand Command(string t)
        {
            var cmd = S.Db.CreateCommand();
            cmd.CommandText = Sql.Unmask(t, lits);
            foreach (var kv in Vars) cmd.Parameters.AddWithValue(kv.Key, kv.Value ?? DBNull.Value);
            return cmd;
        }

        // Column types from the schema: int and identity columns as INT, bigint as BIGINT, money and float
        // as FLOAT, the rest (varchar, text) as NVARCHAR. An expression column (count(*)) goes by its value.
        void ResultSet(SqliteDataReader r)
        {
            int n = r.FieldCount;
            var type = new int[n]; var len = new int[n]; var rows = new List<object[]>();
            void Types()
            {
                for (int i = 0; i < n; i++)
                {
                    string d;
                    try { d = Regex.Match(r.GetDataTypeName(i), @"^\w*").Value.ToLowerInvariant(); } catch { d = ""; }
                    type[i] = d == "int" || d == "integer" || d == "bigint" ? 0x26 : d == "money" || d == "float" || d == "real" ? 0x6D : 0xE7;
                    len[i] = d == "int" || d == "integer" ? 4 : 8;
                }
            }
            while (r.Read())
            {
                if (rows.Count == 0) Types();
                var row = new object[n];
                for (int i = 0; i < n; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                rows.Add(row);
            }
            if (rows.Count == 0) Types();
            W.B(0x81); W.U16(n);
            for (int i = 0; i < n; i++)
            {
                W.I32(0); W.U16(1); W.B(type[i]);
                if (type[i] == 0xE7) { W.U16(8000); W.Bytes(TdsWriter.Collation); } else W.B(len[i]);
                W.BVarChar(r.GetName(i));
            }
            foreach (var row in rows)
            {
                W.B(0xD1);
                for (int i = 0; i < n; i++) W.Value(type[i], len[i], row[i]);
            }
            W.Done(doneToken, 0x11, 0xC1, rows.Count);
        }
    }
}
