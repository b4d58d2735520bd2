// Stand-in SQL Server for this project's tests and local runs: the TDS 7.4 side (packets, login, RPC, tokens).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStub
{
    // A parameter as it arrives in an RPC request.
    class RpcParam
    {
        public string Name;
        public bool Output;
        public byte[] TypeInfo;
        public int Type, MaxLen;
        public object Value;
    }

    // Builds a token stream and sends it split into packets.
    class TdsWriter
    {
        public MemoryStream Buf = new MemoryStream();
        public int LastDone = -1;
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS

        public void B(int b) { Buf.WriteByte((byte)b); }
        public void U16(int v) { B(v); B(v >> 8); }
        public void I32(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void I64(long v) { Bytes(BitConverter.GetBytes(v)); }
        public void Bytes(byte[] b) { Buf.Write(b, 0, b.Length); }
        public void BVarChar(string s) { B(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVarChar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        public void Done(int token, int status, int curCmd, long count)
        {
            LastDone = (int)Buf.Length;
            B(token); U16(status); U16(curCmd); I64(count);
        }
        // Ends a batch: clears the MORE bit of the last DONE, or adds a final DONE when there is none.
        public void Finish()
        {
            if (LastDone >= 0 && LastDone + 13 == Buf.Length) Buf.GetBuffer()[LastDone + 1] &= 0xFE;
            else Done(0xFD, 0, 0, 0);
        }
        public void Error(int number, int cls, string msg)
        {
            var t = new TdsWriter();
            t.I32(number); t.B(1); t.B(cls); t.UsVarChar(msg); t.BVarChar("SQLSTUB"); t.BVarChar(""); t.I32(1);
            B(0xAA); U16((int)t.Buf.Length); Bytes(t.Buf.ToArray());
        }
        public void EnvChange(int type, byte[] newV, byte[] oldV)
        {
            B(0xE3); U16(3 + newV.Length + oldV.Length); B(type);
            B(newV.Length); Bytes(newV); B(oldV.Length); Bytes(oldV);
        }
        public void EnvChange(int type, string newV, string oldV)
        {
            var n = Encoding.Unicode.GetBytes(newV); var o = Encoding.Unicode.GetBytes(oldV);
            B(0xE3); U16(3 + n.Length + o.Length); B(type);
            B(newV.Length); Bytes(n); B(oldV.Length); Bytes(o);
        }

        // Writes a column or output parameter value: INTN (4 or 8 bytes), FLTN (8) or NVARCHAR.
        public void Value(int type, int len, object v)
        {
            if (v == null) { if (type == 0xE7) U16(0xFFFF); else B(0); return; }
            if (type == 0x26) { B(len); if (len == 4) I32((int)Sql.ToLong(v)); else I64(Sql.ToLong(v)); }
            else if (type == 0x6D) { B(8); Bytes(BitConverter.GetBytes(Sql.ToDouble(v))); }
            else { var s = Encoding.Unicode.GetBytes(Sql.ToText(v)); U16(s.Length); Bytes(s); }
        }
    }

    // Reads the little-endian fields of a request payload.
    class TdsReader
    {
        static readonly Encoding Ansi;
        static TdsReader()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Ansi = Encoding.GetEncoding(1252);
        }

        public byte[] D; public int P;
        public TdsReader(byte[] d, int p) { D = d; P = p; }
        public int B() { return D[P++]; }
        public int U16() { int v = D[P] | (D[P + 1] << 8); P += 2; return v; }
        public int I32() { int v = BitConverter.ToInt32(D, P); P += 4; return v; }
        public byte[] Bytes(int n) { var b = new byte[n]; Array.Copy(D, P, b, 0, n); P += n; return b; }
        public string Ucs2(int chars) { var s = Encoding.Unicode.GetString(D, P, chars * 2); P += chars * 2; return s; }
        public bool More { get { return P < D.Length; } }

        // The types the program sends: VarChar (BIGVARCHAR), Text (TEXT), strings given to AddWithValue
        // (NVARCHAR), Int and BigInt (INTN), Money (MONEYN), doubles given to AddWithValue (FLTN).
        public RpcParam Param()
        {
            var p = new RpcParam();
            p.Name = Ucs2(B());
            p.Output = (B() & 1) != 0;
            int start = P;
            int t = p.Type = B();
            bool text = t == 0x23, chars = text || t == 0xA7 || t == 0xE7;
            if (!chars && t != 0x26 && t != 0x6D && t != 0x6E) throw new SqlErr(50000, "Unsupported parameter type 0x" + t.ToString("X2") + ".");
            p.MaxLen = text ? I32() : chars ? U16() : B();
            if (chars) P += TdsWriter.Collation.Length;
            p.TypeInfo = new byte[P - start]; Array.Copy(D, start, p.TypeInfo, 0, P - start);

            int n = text ? I32() : chars ? U16() : B();
            if (text ? n == -1 : chars ? n == 0xFFFF : n == 0) return p; // NULL
            byte[] r = Bytes(n);
            if (t == 0xE7) p.Value = Encoding.Unicode.GetString(r);
            else if (chars) p.Value = Ansi.GetString(r);
            else if (t == 0x26) p.Value = n == 4 ? BitConverter.ToInt32(r, 0) : BitConverter.ToInt64(r, 0);
            else if (t == 0x6D) p.Value = BitConverter.ToDouble(r, 0);
            else p.Value = (((long)BitConverter.ToInt32(r, 0) << 32) | (uint)BitConverter.ToInt32(r, 4)) / 10000.0;
            return p;
        }
    }

    // One client connection (or the loader, when Client is null).
    class Session
    {
        public TcpClient Client;
        NetworkStream ns;
        public SqliteConnection Db;
        bool inTx;
        long txId;
        int packetSize = 4096, spid, packetId;
        public Session(TcpClient c, int id) { Client = c; spid = id; Db = Sql.Open(); }

        public void Run()
        {
            try
            {
                ns = Client.GetStream();
                while (true)
                {
                    byte[] msg = ReadMessage(out int type, out int status);
                    if (msg == null) break;
                    var w = new TdsWriter();
                    if (type == 0x12) { PreLogin(w); Send(w); continue; }
                    if (type == 0x10)
                    {
                        int size = Login(msg, w);
                        Send(w);
                        if (size == 0) break;
                        packetSize = size; continue;
                    }
                    try
                    {
                        // A pooled connection's first request carries the reset flag: an open transaction ends.
                        if ((status & 0x08) != 0 && inTx) { inTx = false; Sql.Run(Db, "ROLLBACK"); }
                        var r = new TdsReader(msg, BitConverter.ToInt32(msg, 0)); // after ALL_HEADERS
                        if (type == 1) { new Exec(this, w, false).Batch(r.Ucs2((msg.Length - r.P) / 2)); w.Finish(); }
                        else if (type == 3) Rpc(r, w);
                        else { TxRequest(r, w); w.Done(0xFD, 0, 0, 0); }
                    }
                    catch (Exception e)
                    {
                        var err = SqlErr.From(e);
                        w.Error(err.Number, 16, err.Message);
                        w.Done(type == 3 ? 0xFE : 0xFD, 2, 0, 0);
                    }
                    Send(w);
                }
            }
            catch (IOException) { }
            catch (Exception e) { Console.Error.WriteLine("session " + spid + ": " + e); }
            finally
            {
                Sql.DropTempTables(this);
                Db.Dispose();
                Client.Close();
            }
        }

        // Transaction manager requests: 5 begin, 7 commit, 8 rollback.
        void TxRequest(TdsReader r, TdsWriter w)
        {
            int req = r.U16();
            if (req == 5)
            {
                // The isolation level sent with a begin request is never read here, while SQL
                // Server applies it to the new transaction.
                Sql.Run(Db, "BEGIN IMMEDIATE"); inTx = true;
                w.EnvChange(8, BitConverter.GetBytes(++txId), new byte[0]);
            }
            else
            {
                // Any request other than 5 and 7 runs ROLLBACK here, a save-point request (9)
                // included, whereas SQL Server would set a save point for it.
                Sql.Run(Db, req == 7 ? "COMMIT" : "ROLLBACK"); inTx = false;
                w.EnvChange(req == 7 ? 9 : 10, new byte[0], BitConverter.GetBytes(txId));
            }
        }

        // One RPC: sp_executesql (sent by procedure id) or a stored procedure by name.
        void Rpc(TdsReader r, TdsWriter w)
        {
            int nameLen = r.U16();
            string name = nameLen == 0xFFFF ? "sp_executesql" : r.Ucs2(nameLen).ToLowerInvariant();
            r.P += nameLen == 0xFFFF ? 4 : 2; // procedure id, option flags
            var ps = new List<RpcParam>();
            while (r.More) ps.Add(r.Param());
            var ex = new Exec(this, w, true);
            foreach (var p in ps) if (p.Name != "") ex.Vars[p.Name.ToLowerInvariant()] = p.Value;
            if (name == "sp_executesql") ex.Batch((string)ps[0].Value);
            else ex.CallProc(name);
            // The status is always 0 here, whereas SQL Server returns the value given by the
            // procedure's RETURN statement.
            w.B(0x79); w.I32(0); // RETURNSTATUS
            for (int i = 0; i < ps.Count; i++)
            {
                var p = ps[i];
                if (!p.Output) continue;
                ex.Vars.TryGetValue(p.Name.ToLowerInvariant(), out object v);
                w.B(0xAC); w.U16(i); w.BVarChar(p.Name); w.B(1); w.I32(0); w.U16(1);
                w.Bytes(p.TypeInfo); w.Value(p.Type, p.MaxLen, v);
            }
            w.Done(0xFE, 0, 0xE0, 0);
        }

        void PreLogin(TdsWriter w)
        {
            int[] lens = { 6, 1, 1, 4, 1 };
            int off = 5 * 5 + 1;
            for (int i = 0; i < 5; i++) { w.B(i); w.B(off >> 8); w.B(off); w.B(0); w.B(lens[i]); off += lens[i]; }
            w.B(0xFF);
            w.Bytes(new byte[] { 16, 0, 0x03, 0xE8, 0, 0 }); // version 16.0.1000
            // Encryption is never offered here, while SQL Server supports at least encrypting the
            // login packet.
            w.B(2); // ENCRYPT_NOT_SUP
            w.B(0); // INSTOPT
            w.Bytes(new byte[] { 0, 0, (byte)(spid >> 8), (byte)spid }); // THREADID
            w.B(0); // MARS off
        }

        int Login(byte[] m, TdsWriter w)
        {
            string Field(int at) { int o = BitConverter.ToUInt16(m, at), n = BitConverter.ToUInt16(m, at + 2); return Encoding.Unicode.GetString(m, o, n * 2); }
            string user = Field(40), db = Field(68);
            int po = BitConverter.ToUInt16(m, 44), pn = BitConverter.ToUInt16(m, 46);
            var pw = new byte[pn * 2];
            for (int i = 0; i < pw.Length; i++) { int b = m[po + i] ^ 0xA5; pw[i] = (byte)(((b & 0x0F) << 4) | (b >> 4)); }
            string pass = Encoding.Unicode.GetString(pw);
            if (!string.Equals(user, Server.Login, StringComparison.OrdinalIgnoreCase) || pass != Server.Password)
            {
                w.Error(18456, 14, "Login failed for user '" + user + "'.");
                w.Done(0xFD, 2, 0, 0);
                return 0;
            }
            // Any requested size is accepted and echoed back here, whereas SQL Server only allows
            // sizes from 512 to 32767 bytes.
            int size = BitConverter.ToInt32(m, 8); // the packet size the client asks for
            var prog = "SQL Server";
            w.B(0xAD); w.U16(1 + 4 + 1 + prog.Length * 2 + 4); w.B(1);
            w.Bytes(new byte[] { 0x74, 0, 0, 4 }); w.BVarChar(prog); w.Bytes(new byte[] { 16, 0, 0x03, 0xE8 });
            // The database named in the login is reported as current with no check that it exists,
            // whereas SQL Server fails the login for an unknown database.
            w.EnvChange(1, db, "master");
            w.EnvChange(7, TdsWriter.Collation, new byte[0]);
            w.EnvChange(4, size.ToString(), "4096");
            w.Done(0xFD, 0, 0, 0);
            return size;
        }

        byte[] ReadMessage(out int type, out int status)
        {
            type = status = 0;
            var ms = new MemoryStream(); var h = new byte[8]; bool first = true;
            while (true)
            {
                if (!ReadFull(h, 8)) return null;
                int len = (h[2] << 8) | h[3];
                if (first) { type = h[0]; status = h[1]; first = false; }
                var b = new byte[len - 8];
                if (!ReadFull(b, b.Length)) return null;
                ms.Write(b, 0, b.Length);
                if ((h[1] & 1) != 0) return ms.ToArray();
            }
        }

        bool ReadFull(byte[] b, int n)
        {
            int got = 0;
            while (got < n) { int k = ns.Read(b, got, n - got); if (k <= 0) return false; got += k; }
            return true;
        }

        void Send(TdsWriter w)
        {
            byte[] data = w.Buf.ToArray();
            int chunk = packetSize - 8, pos = 0;
            var outb = new MemoryStream();
            do
            {
                int n = Math.Min(chunk, data.Length - pos);
                bool last = pos + n >= data.Length;
                int len = n + 8;
                outb.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)(len >> 8), (byte)len, (byte)(spid >> 8), (byte)spid, (byte)(++packetId), 0 }, 0, 8);
                outb.Write(data, pos, n);
                pos += n;
            } while (pos < data.Length);
            var o = outb.ToArray();
            ns.Write(o, 0, o.Length);
        }
    }
}
