// Stand-in SQL Server for this project's tests and local runs: the TDS 7.4 side (packets, login, RPC, tokens).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStub
{
    // A parameter as it arrives in an RPC request.
    class RpcParam
    {
        public string Name = "";
        public bool Output;
        public byte[] TypeInfo;
        public byte Type, Prec, Scale;
        public int MaxLen;
        public object Value;
    }

    // Builds a token stream and sends it split into packets.
    class TdsWriter
    {
        public MemoryStream Buf = new MemoryStream();
        public int LastDone = -1;
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General_CI_AS
        public static readonly Encoding Ansi;
        static TdsWriter()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Ansi = Encoding.GetEncoding(1252);
        }

        public void B(int b) { Buf.WriteByte((byte)b); }
        public void U16(int v) { B(v); B(v >> 8); }
        public void I32(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void I64(long v) { Bytes(BitConverter.GetBytes(v)); }
        public void Bytes(byte[] b) { Buf.Write(b, 0, b.Length); }
        public void BVarChar(string s)
        {
            if (s.Length > 255) s = s.Substring(0, 255);
            B(s.Length); Bytes(Encoding.Unicode.GetBytes(s));
        }
        public void UsVarChar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        public void Done(int token, int status, int curCmd, long count)
        {
            LastDone = (int)Buf.Length;
            B(token); U16(status); U16(curCmd); I64(count);
        }
        // Clears the MORE bit of the last DONE, or adds a final DONE when there is none.
        public void Finish(int token, int extraStatus)
        {
            if (LastDone >= 0 && LastDone + 13 == Buf.Length && extraStatus == 0 && Buf.GetBuffer()[LastDone] == token)
            { Buf.GetBuffer()[LastDone + 1] &= 0xFE; return; }
            Done(token, extraStatus, 0, 0);
        }
        public void Error(int number, int cls, string msg, string proc = "")
        {
            var t = new TdsWriter();
            t.I32(number); t.B(1); t.B(cls); t.UsVarChar(msg); t.BVarChar("SQLSTUB"); t.BVarChar(proc); t.I32(1);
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

        public void Plp(byte[] data)
        {
            I64(data.Length);
            if (data.Length > 0) { I32(data.Length); Bytes(data); }
            I32(0);
        }

        // Writes a value in the form the given TYPE_INFO describes (used for output parameters).
        public void Value(byte type, int maxLen, byte scale, object v)
        {
            bool isNull = v == null || v is DBNull;
            switch (type)
            {
                case 0x26: // INTN
                    if (isNull) { B(0); return; }
                    long l = Sql.ToLong(v);
                    B(maxLen);
                    if (maxLen == 1) B((byte)l); else if (maxLen == 2) U16((int)l); else if (maxLen == 4) I32((int)l); else I64(l);
                    return;
                case 0x68: if (isNull) B(0); else { B(1); B(Sql.ToLong(v) != 0 ? 1 : 0); } return;
                case 0x6D: // FLTN
                    if (isNull) { B(0); return; }
                    if (maxLen == 4) { B(4); Bytes(BitConverter.GetBytes((float)Sql.ToDouble(v))); } else { B(8); Bytes(BitConverter.GetBytes(Sql.ToDouble(v))); }
                    return;
                case 0x6E: // MONEYN
                    if (isNull) { B(0); return; }
                    long m = (long)Math.Round(Sql.ToDouble(v) * 10000);
                    if (maxLen == 4) { B(4); I32((int)m); } else { B(8); I32((int)(m >> 32)); I32((int)m); }
                    return;
                case 0x6A: case 0x6C: // DECIMALN / NUMERICN
                    if (isNull) { B(0); return; }
                    double d = Sql.ToDouble(v);
                    var big = new BigInteger(Math.Round(Math.Abs(d) * Math.Pow(10, scale)));
                    var mag = big.ToByteArray();
                    B(maxLen); B(d < 0 ? 0 : 1);
                    for (int i = 0; i < maxLen - 1; i++) B(i < mag.Length ? mag[i] : 0);
                    return;
                case 0x6F: // DATETIMN
                    if (isNull) { B(0); return; }
                    DateTime? dt = Sql.ToDate(v);
                    if (dt == null) { B(0); return; }
                    var span = dt.Value - new DateTime(1900, 1, 1);
                    B(8); I32((int)Math.Floor(span.TotalDays));
                    I32((int)Math.Round((span.TotalDays - Math.Floor(span.TotalDays)) * 86400 * 300));
                    return;
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0x23: case 0x63:
                    bool uni = type == 0xE7 || type == 0xEF || type == 0x63;
                    byte[] data = isNull ? null : (uni ? Encoding.Unicode : Ansi).GetBytes(Sql.ToText(v));
                    if (maxLen == 0xFFFF) { if (data == null) I64(-1); else Plp(data); }
                    else if (type == 0x23 || type == 0x63) { if (data == null) I32(-1); else { I32(data.Length); Bytes(data); } }
                    else { if (data == null) U16(0xFFFF); else { U16(data.Length); Bytes(data); } }
                    return;
                default: // anything else was answered with NVARCHAR type info
                    if (isNull) U16(0xFFFF); else { var s = Encoding.Unicode.GetBytes(Sql.ToText(v)); U16(s.Length); Bytes(s); }
                    return;
            }
        }
    }

    // Reads the little-endian fields of a request payload.
    class TdsReader
    {
        public byte[] D; public int P;
        public TdsReader(byte[] d, int p) { D = d; P = p; }
        public int B() { return D[P++]; }
        public int U16() { int v = D[P] | (D[P + 1] << 8); P += 2; return v; }
        public int I32() { int v = BitConverter.ToInt32(D, P); P += 4; return v; }
        public long I64() { long v = BitConverter.ToInt64(D, P); P += 8; return v; }
        public byte[] Bytes(int n) { var b = new byte[n]; Array.Copy(D, P, b, 0, n); P += n; return b; }
        public string Ucs2(int chars) { var s = Encoding.Unicode.GetString(D, P, chars * 2); P += chars * 2; return s; }
        public bool More { get { return P < D.Length; } }

        public RpcParam Param()
        {
            var p = new RpcParam();
            p.Name = Ucs2(B());
            p.Output = (B() & 1) != 0;
            int start = P;
            byte t = (byte)B(); p.Type = t;
            bool chars = t == 0xA7 || t == 0xAF || t == 0xE7 || t == 0xEF || t == 0x23 || t == 0x63;
            bool ushortLen = t == 0xA5 || t == 0xA7 || t == 0xAD || t == 0xAF || t == 0xE7 || t == 0xEF;
            bool longLen = t == 0x22 || t == 0x23 || t == 0x63;
            if (ushortLen) p.MaxLen = U16();
            else if (longLen) p.MaxLen = I32();
            else if (t == 0x6A || t == 0x6C) { p.MaxLen = B(); p.Prec = (byte)B(); p.Scale = (byte)B(); }
            else if (t == 0x29 || t == 0x2A || t == 0x2B) p.Scale = (byte)B();
            else if (t == 0x28) p.MaxLen = 3;
            else if (t == 0x24 || t == 0x26 || t == 0x68 || t == 0x6D || t == 0x6E || t == 0x6F) p.MaxLen = B();
            else if (t == 0x30 || t == 0x32) p.MaxLen = 1; else if (t == 0x34) p.MaxLen = 2;
            else if (t == 0x38 || t == 0x3A || t == 0x3B || t == 0x7A) p.MaxLen = 4;
            else if (t == 0x3C || t == 0x3D || t == 0x3E || t == 0x7F) p.MaxLen = 8;
            else if (t == 0x1F) p.MaxLen = 0;
            else throw new SqlErr(8016, "The incoming RPC request has an unsupported parameter type 0x" + t.ToString("X2") + ".");
            if (chars) P += 5;
            p.TypeInfo = new byte[P - start]; Array.Copy(D, start, p.TypeInfo, 0, P - start);

            byte[] raw;
            if (ushortLen && p.MaxLen == 0xFFFF) raw = PlpValue();
            else if (ushortLen) { int n = U16(); raw = n == 0xFFFF ? null : Bytes(n); }
            else if (longLen) { int n = I32(); raw = n == -1 ? null : Bytes(n); }
            else if (t == 0x1F) raw = null;
            else if (t >= 0x30 && t <= 0x7F && t != 0x6A && t != 0x6C && t != 0x6D && t != 0x6E && t != 0x6F && t != 0x68) raw = Bytes(p.MaxLen);
            else { int n = B(); raw = n == 0 ? null : Bytes(n); }
            p.Value = raw == null ? null : Decode(t, raw, p.Scale, chars && (t == 0xE7 || t == 0xEF || t == 0x63));
            return p;
        }

        byte[] PlpValue()
        {
            long total = I64();
            if (total == -1) return null;
            var ms = new MemoryStream();
            while (true) { int n = I32(); if (n == 0) break; ms.Write(D, P, n); P += n; }
            return ms.ToArray();
        }

        static object Decode(byte t, byte[] r, byte scale, bool unicode)
        {
            switch (t)
            {
                case 0xE7: case 0xEF: case 0x63: return Encoding.Unicode.GetString(r);
                case 0xA7: case 0xAF: case 0x23: return TdsWriter.Ansi.GetString(r);
                case 0x26: case 0x30: case 0x34: case 0x38: case 0x7F: case 0x32: case 0x68:
                    if (r.Length == 1) return (long)r[0];
                    if (r.Length == 2) return (long)BitConverter.ToInt16(r, 0);
                    if (r.Length == 4) return (long)BitConverter.ToInt32(r, 0);
                    return BitConverter.ToInt64(r, 0);
                case 0x6D: case 0x3B: case 0x3E:
                    return r.Length == 4 ? (double)BitConverter.ToSingle(r, 0) : BitConverter.ToDouble(r, 0);
                case 0x6E: case 0x3C: case 0x7A:
                    if (r.Length == 4) return BitConverter.ToInt32(r, 0) / 10000.0;
                    return (((long)BitConverter.ToInt32(r, 0) << 32) | (uint)BitConverter.ToInt32(r, 4)) / 10000.0;
                case 0x6A: case 0x6C:
                    var mag = new byte[r.Length]; Array.Copy(r, 1, mag, 0, r.Length - 1);
                    double d = (double)new BigInteger(mag) / Math.Pow(10, scale);
                    return r[0] == 0 ? -d : d;
                case 0x6F: case 0x3D: case 0x3A:
                    DateTime dt;
                    if (r.Length == 4) dt = new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(r, 0)).AddMinutes(BitConverter.ToUInt16(r, 2));
                    else dt = new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(r, 0)).AddMilliseconds(BitConverter.ToUInt32(r, 4) * 10 / 3.0);
                    return Sql.DateText(dt);
                case 0x28: case 0x2A:
                    int o = r.Length - 3;
                    var date = new DateTime(1, 1, 1).AddDays(r[o] | (r[o + 1] << 8) | (r[o + 2] << 16));
                    if (t == 0x28) return date.ToString("yyyy-MM-dd");
                    long ticks = 0; for (int i = o - 1; i >= 0; i--) ticks = (ticks << 8) | r[i];
                    for (int i = scale; i < 7; i++) ticks *= 10;
                    return Sql.DateText(date.AddTicks(ticks));
                case 0x24: return new Guid(r).ToString().ToUpperInvariant();
                default: return r;
            }
        }
    }

    // One client connection (or the loader, when Client is null).
    class Session
    {
        public TcpClient Client;
        NetworkStream ns;
        public SqliteConnection Db;
        public bool InTx;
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
                    int status;
                    byte[] msg = ReadMessage(out int type, out status);
                    if (msg == null) break;
                    if ((status & 0x18) != 0) Reset((status & 0x10) != 0);
                    var w = new TdsWriter();
                    if (type == 0x12) { PreLogin(w); Send(w, 4); continue; }
                    if (type == 0x10)
                    {
                        int size = Login(msg, w);
                        Send(w, 4);
                        if (size == 0) break;
                        packetSize = size; continue;
                    }
                    if (type == 6) { w.Done(0xFD, 0x20, 0, 0); Send(w, 4); continue; }
                    try
                    {
                        var r = new TdsReader(msg, 0);
                        if (type == 1 || type == 3 || type == 14) r.P = BitConverter.ToInt32(msg, 0); // ALL_HEADERS
                        if (type == 1) { new Exec(this, w, false).Batch(r.Ucs2((msg.Length - r.P) / 2)); w.Finish(0xFD, 0); }
                        else if (type == 3) Rpc(r, w);
                        else if (type == 14) { TxRequest(r, w); w.Done(0xFD, 0, 0, 0); }
                        else throw new SqlErr(50000, "Unsupported request type " + type + ".");
                    }
                    catch (Exception e)
                    {
                        var err = SqlErr.From(e);
                        w.Error(err.Number, 16, err.Message);
                        if (InTx && SQLitePCL.raw.sqlite3_get_autocommit(Db.Handle) != 0)
                        { InTx = false; w.EnvChange(10, new byte[0], BitConverter.GetBytes(txId)); }
                        w.Done(type == 3 ? 0xFE : 0xFD, 2, 0, 0);
                    }
                    Send(w, 4);
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e) { Console.Error.WriteLine("session " + spid + ": " + e); }
            finally
            {
                Sql.DropTempTables(this);
                try { Db.Dispose(); } catch { }
                Client.Close();
            }
        }

        void Reset(bool keepTx)
        {
            if (InTx && !keepTx) { try { Sql.Run(Db, "ROLLBACK"); } catch { } InTx = false; }
        }

        public void BeginTx(TdsWriter w)
        {
            if (!InTx) { Sql.Run(Db, "BEGIN IMMEDIATE"); InTx = true; }
            w.EnvChange(8, BitConverter.GetBytes(++txId), new byte[0]);
        }
        public void EndTx(TdsWriter w, bool commit)
        {
            if (!InTx) throw new SqlErr(3902, "The " + (commit ? "COMMIT" : "ROLLBACK") + " TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            try { Sql.Run(Db, commit ? "COMMIT" : "ROLLBACK"); }
            finally { InTx = SQLitePCL.raw.sqlite3_get_autocommit(Db.Handle) == 0; }
            w.EnvChange(commit ? 9 : 10, new byte[0], BitConverter.GetBytes(txId));
        }

        void TxRequest(TdsReader r, TdsWriter w)
        {
            int req = r.U16();
            if (req == 5) BeginTx(w);
            else if (req == 7 || req == 8)
            {
                bool begin = false;
                if (r.More) { r.Ucs2(r.B()); if (r.More) begin = (r.B() & 1) != 0; }
                EndTx(w, req == 7);
                if (begin) BeginTx(w);
            }
        }

        void Rpc(TdsReader r, TdsWriter w)
        {
            while (r.More)
            {
                int nameLen = r.U16();
                string name = nameLen == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Ucs2(nameLen);
                r.U16(); // option flags
                var ps = new List<RpcParam>();
                while (r.More && r.D[r.P] != 0xFF && r.D[r.P] != 0x80) ps.Add(r.Param());
                if (r.More) r.P++;
                name = Sql.ProcName(name);
                var ex = new Exec(this, w, true);
                if (name == "sp_executesql")
                {
                    if (ps.Count == 0) throw new SqlErr(201, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
                    for (int i = 2; i < ps.Count; i++) ex.Vars[ps[i].Name.ToLowerInvariant()] = ps[i].Value;
                    ex.Batch(Sql.ToText(ps[0].Value));
                }
                else ex.CallProc(name, ps);
                w.B(0x79); w.I32(ex.ReturnStatus);
                for (int i = 0; i < ps.Count; i++)
                {
                    var p = ps[i];
                    if (!p.Output) continue;
                    ex.Vars.TryGetValue(p.Name.ToLowerInvariant(), out object v);
                    w.B(0xAC); w.U16(i); w.BVarChar(p.Name); w.B(1); w.I32(0); w.U16(1);
                    bool known = p.Type == 0x26 || p.Type == 0x68 || p.Type == 0x6D || p.Type == 0x6E || p.Type == 0x6A || p.Type == 0x6C
                        || p.Type == 0x6F || p.Type == 0xE7 || p.Type == 0xEF || p.Type == 0xA7 || p.Type == 0xAF;
                    if (known) { w.Bytes(p.TypeInfo); w.Value(p.Type, p.MaxLen, p.Scale, v); }
                    else { w.B(0xE7); w.U16(8000); w.Bytes(TdsWriter.Collation); w.Value(0, 0, 0, v); }
                }
                w.Done(0xFE, r.More ? 1 : 0, 0xE0, 0);
            }
        }

        void PreLogin(TdsWriter w)
        {
            int[] lens = { 6, 1, 1, 4, 1 };
            int off = 5 * 5 + 1;
            for (int i = 0; i < 5; i++) { w.B(i); w.B(off >> 8); w.B(off); w.B(0); w.B(lens[i]); off += lens[i]; }
            w.B(0xFF);
            w.Bytes(new byte[] { 16, 0, 0x03, 0xE8, 0, 0 }); // version 16.0.1000
            w.B(2); // ENCRYPT_NOT_SUP
            w.B(0); // INSTOPT
            w.Bytes(new byte[] { 0, 0, (byte)(spid >> 8), (byte)spid }); // THREADID
            w.B(0); // MARS off
        }

        int Login(byte[] m, TdsWriter w)
        {
            int reqSize = BitConverter.ToInt32(m, 8);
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
            int size = reqSize >= 512 && reqSize <= 32767 ? reqSize : 4096;
            if (db == "") db = "master";
            var prog = "SQL Server";
            w.B(0xAD); w.U16(1 + 4 + 1 + prog.Length * 2 + 4); w.B(1);
            w.Bytes(new byte[] { 0x74, 0, 0, 4 }); w.BVarChar(prog); w.Bytes(new byte[] { 16, 0, 0x03, 0xE8 });
            w.EnvChange(1, db, "master");
            w.EnvChange(7, TdsWriter.Collation, new byte[0]);
            w.EnvChange(2, "us_english", "");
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
                var b = new byte[Math.Max(0, len - 8)];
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

        void Send(TdsWriter w, int type)
        {
            byte[] data = w.Buf.ToArray();
            int chunk = packetSize - 8, pos = 0;
            var outb = new MemoryStream();
            do
            {
                int n = Math.Min(chunk, data.Length - pos);
                bool last = pos + n >= data.Length;
                int len = n + 8;
                outb.Write(new byte[] { (byte)type, (byte)(last ? 1 : 0), (byte)(len >> 8), (byte)len, (byte)(spid >> 8), (byte)spid, (byte)(++packetId), 0 }, 0, 8);
                outb.Write(data, pos, n);
                pos += n;
            } while (pos < data.Length);
            var o = outb.ToArray();
            ns.Write(o, 0, o.Length);
        }
    }
}
