// Stand-in SQL Server: the TDS side (listener, packets, login, batches, RPC, transactions, tokens).
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

/// <summary>An SQL error as the server reports it in an ERROR token.</summary>
public class SqlErr(int number, string message, byte cls = 16) : Exception(message)
{
    public int Number = number;
    public byte Class = cls;
}

/// <summary>One client connection: its login, current database and open transaction.</summary>
public class Session
{
    public int Spid;
    public Login Login;
    public string LoginDb = "master", Db = "master";
    public byte[] Tran;
}

/// <summary>A TDS server on 127.0.0.1 that answers from the in-memory state of an <see cref="Engine"/>.</summary>
public sealed class StandInServer : IDisposable
{
    readonly TcpListener listener;
    readonly List<TcpClient> clients = new();
    int nextSpid = 51;
    public Engine Engine { get; }
    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    StandInServer(int port, string saPassword)
    {
        Engine = new Engine(saPassword);
        listener = new TcpListener(IPAddress.Loopback, port);
    }

    /// <summary>Starts listening on 127.0.0.1 (port 0 takes a free one) and serves each connection on its own thread.</summary>
    public static StandInServer Start(int port, string saPassword)
    {
        var s = new StandInServer(port, saPassword);
        s.listener.Start();
        new Thread(s.Accept) { IsBackground = true }.Start();
        return s;
    }

    void Accept()
    {
        try
        {
            while (true)
            {
                var c = listener.AcceptTcpClient();
                c.NoDelay = true;
                lock (clients) clients.Add(c);
                new Thread(() => Serve(c)) { IsBackground = true }.Start();
            }
        }
        catch (Exception) { } // the listener was stopped
    }

    public void Dispose()
    {
        listener.Stop();
        lock (clients) clients.ForEach(c => c.Close());
    }

    void Serve(TcpClient client)
    {
        var s = new Session { Spid = Interlocked.Increment(ref nextSpid) };
        var net = client.GetStream();
        int packetSize = 4096;
        try
        {
            while (Read(net) is var (type, status, data) && data != null)
            {
                var t = new TdsOut();
                if ((status & 0x18) != 0) Engine.Reset(s); // RESETCONNECTION(SKIPTRAN)
                bool close = false;
                switch (type)
                {
                    case 0x12: PreLogin(t); break;
                    case 0x10: close = !Login7(s, data, t, ref packetSize); break;
                    case 0x01: lock (Engine) Engine.Batch(s, Encoding.Unicode.GetString(data, HeadersLen(data), data.Length - HeadersLen(data)), t); break;
                    case 0x03: lock (Engine) Rpc(s, new TdsIn(data, HeadersLen(data)), t); break;
                    case 0x0E: lock (Engine) TransMgr(s, new TdsIn(data, HeadersLen(data)), t); break;
                    case 0x06: t.Done(0xFD, 0x20, 0); break;
                    default: return;
                }
                Send(net, t.ToArray(), packetSize);
                if (close) return;
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
        finally
        {
            lock (clients) clients.Remove(client);
            client.Close();
        }
    }

    static int HeadersLen(byte[] data) => BinaryPrimitives.ReadInt32LittleEndian(data);

    static (byte, byte, byte[]) Read(Stream net)
    {
        var msg = new MemoryStream();
        var h = new byte[8];
        byte type = 0, status = 0;
        for (bool first = true; ; first = false)
        {
            if (!ReadFull(net, h)) return (0, 0, null);
            var body = new byte[((h[2] << 8) | h[3]) - 8];
            if (!ReadFull(net, body)) return (0, 0, null);
            if (first) { type = h[0]; status = h[1]; }
            msg.Write(body);
            if ((h[1] & 1) != 0) return (type, status, msg.ToArray());
        }
    }

    static bool ReadFull(Stream net, byte[] buf)
    {
        for (int n = 0, r; n < buf.Length; n += r)
            if ((r = net.Read(buf, n, buf.Length - n)) == 0) return false;
        return true;
    }

    /// <summary>Sends a reply message split into packets of at most packetSize bytes, all in one write.</summary>
    static void Send(Stream net, byte[] payload, int packetSize)
    {
        var all = new MemoryStream();
        int chunk = packetSize - 8, id = 1, off = 0;
        do
        {
            int n = Math.Min(chunk, payload.Length - off);
            bool last = off + n == payload.Length;
            // Bytes 4 and 5 of each header, where SQL Server puts the session's SPID, are always
            // zero here.
            all.Write([0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id++, 0]);
            all.Write(payload, off, n);
            off += n;
        } while (off < payload.Length);
        net.Write(all.ToArray());
    }

    // The version reported in PRELOGIN and LOGINACK: 11.0.2100 (SQL Server 2012).
    static readonly byte[] Version = [11, 0, 0x08, 0x34];

    static void PreLogin(TdsOut t)
    {
        // Options VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID, MARS; then their data.
        byte[] lens = [6, 1, 1, 4, 1];
        int off = lens.Length * 5 + 1;
        for (int i = 0; i < lens.Length; i++) { t.U8((byte)i); t.U16BE(off); t.U16BE(lens[i]); off += lens[i]; }
        t.U8(0xFF);
        t.Raw([.. Version, 0, 0, 2, 0, 0, 0, 0, 0, 0]);
    }

    bool Login7(Session s, byte[] d, TdsOut t, ref int packetSize)
    {
        string Field(int at)
        {
            int off = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(at)), len = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(at + 2));
            return Encoding.Unicode.GetString(d, off, len * 2);
        }
        string user = Field(40), db = Field(68);
        int pwOff = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(44)), pwLen = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(46));
        var pw = new byte[pwLen * 2];
        for (int i = 0; i < pw.Length; i++) { int b = d[pwOff + i] ^ 0xA5; pw[i] = (byte)(((b & 0x0F) << 4) | (b >> 4)); }
        try
        {
            lock (Engine) Engine.Login(s, user, Encoding.Unicode.GetString(pw), db);
        }
        catch (SqlErr e)
        {
            t.Error(e);
            if (e.Number != 18456) t.Error(new SqlErr(18456, $"Login failed for user '{user}'.", 14));
            t.Done(0xFD, 2, 0);
            return false;
        }
        // The packet size the client asks for is taken as is, with no check against the 512 to
        // 32767 range that SQL Server enforces.
        packetSize = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(8));
        t.EnvChange(1, s.Db, "master");
        t.EnvChangeBytes(7, [0x09, 0x04, 0xD0, 0x00, 0x34], []); // SQL_Latin1_General_CP1_CI_AS
        const string prog = "Microsoft SQL Server";
        // LOGINACK always names TDS 7.4 whatever version LOGIN7 asked for, whereas SQL Server
        // acknowledges the version it agrees on with the client.
        t.U8(0xAD); t.U16(10 + prog.Length * 2); t.U8(1); t.Raw([0x74, 0, 0, 4]); t.BVarChar(prog); t.Raw(Version);
        t.EnvChange(4, packetSize.ToString(), "4096");
        t.Done(0xFD, 0, 0);
        return true;
    }

    void TransMgr(Session s, TdsIn r, TdsOut t)
    {
        int request = r.U16();
        switch (request)
        {
            case 5: // begin
                s.Tran = BitConverter.GetBytes((long)s.Spid << 32 | (uint)Environment.TickCount);
                t.EnvChangeBytes(8, s.Tran, []);
                break;
            case 7: case 8: // commit, rollback: the stand-in applies each statement at once, so both just end the transaction
                t.EnvChangeBytes((byte)(request == 7 ? 9 : 10), [], s.Tran ?? new byte[8]);
                s.Tran = null;
                break;
            default: throw new SqlErr(40000, "The stand-in supports only begin, commit and rollback.");
        }
        t.Done(0xFD, 0, 0);
    }

    /// <summary>One RPC: sp_executesql (id 10) or a procedure called by name.</summary>
    void Rpc(Session s, TdsIn r, TdsOut t)
    {
        int nameLen = r.U16();
        string proc = nameLen == 0xFFFF ? (r.U16() == 10 ? null : "?") : r.Str(nameLen);
        r.U16(); // option flags
        var ps = new List<RpcParam>();
        var ctx = new Ctx(s, t, inProc: true);
        int rc = 0;
        try
        {
            while (r.Pos < r.Data.Length) ps.Add(RpcParam.Read(r));
            if (proc == "?") throw new SqlErr(2812, "The stand-in supports only sp_executesql among the system procedures.");
            if (proc == null)
            {
                string decl = ps.Count > 1 ? (string)ps[1].Value : "";
                foreach (var p in ps.Skip(2))
                {
                    if (p.Default) throw new SqlErr(8178, $"The parameterized query '({decl})' expects the parameter '{p.Name}', which was not supplied.");
                    ctx.Vars[p.Name] = p.Value;
                }
                Engine.Run(ctx, (string)ps[0].Value);
            }
            else rc = Engine.CallByName(ctx, proc, ps.ToDictionary(p => p.Name.TrimStart('@'), p => p.Value, StringComparer.OrdinalIgnoreCase));
        }
        catch (Exception x)
        {
            ctx.Flush(true);
            t.Error(x as SqlErr ?? new SqlErr(50000, "The SQL Server stand-in failed: " + x.Message));
            t.Done(0xFE, 2, 0);
            return;
        }
        ctx.Flush(true);
        t.U8(0x79); t.I32(rc);
        for (int i = 0; i < ps.Count; i++)
            if (ps[i].ByRef) t.ReturnValue(i, ps[i], ctx.Vars.GetValueOrDefault(ps[i].Name));
        t.Done(0xFE, 0, 0);
    }
}

/// <summary>A parameter of an RPC request: name, flags, TYPE_INFO as received, and value.</summary>
public class RpcParam
{
    public string Name;
    public bool ByRef, Default;
    public byte[] TypeInfo;
    public object Value;

    public static RpcParam Read(TdsIn r)
    {
        var p = new RpcParam { Name = r.Str(r.U8()) };
        byte status = r.U8();
        p.ByRef = (status & 1) != 0;
        p.Default = (status & 2) != 0;
        int start = r.Pos;
        byte type = r.U8();
        byte[] v;
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: // INTN, BITN, FLTN, DATETIMN
                r.U8();
                p.TypeInfo = r.Data[start..r.Pos];
                v = r.Bytes(r.U8());
                p.Value = v.Length == 0 ? null : type switch
                {
                    0x26 => v.Length == 8 ? BitConverter.ToInt64(v) : v.Length == 4 ? BitConverter.ToInt32(v) : v.Length == 2 ? (object)(int)BitConverter.ToInt16(v) : (int)v[0],
                    0x68 => v[0] != 0,
                    0x6D => v.Length == 8 ? BitConverter.ToDouble(v) : (double)BitConverter.ToSingle(v),
                    _ => Values.DateTime(v, BitConverter.IsLittleEndian),
                };
                return p;
            case 0xE7: case 0xA7: case 0xAD: case 0xA5: // NVARCHAR, BIGVARCHAR, BIGBINARY, BIGVARBINARY
                int max = r.U16();
                if (type is 0xE7 or 0xA7) r.Bytes(5);
                p.TypeInfo = r.Data[start..r.Pos];
                v = max == 0xFFFF ? r.Plp() : r.U16() is var n && n == 0xFFFF ? null : r.Bytes(n);
                break;
            case 0x63: case 0x23: case 0x22: // NTEXT, TEXT, IMAGE
                r.I32();
                if (type != 0x22) r.Bytes(5);
                p.TypeInfo = r.Data[start..r.Pos];
                v = r.I32() is var m && m == -1 ? null : r.Bytes(m);
                break;
            // SQL Server accepts many more parameter types, among them DECIMALN, DATETIME2N and
            // GUID; here any of them ends the RPC with error 8016.
            default: throw new SqlErr(8016, $"The stand-in does not support parameter type 0x{type:X2} ({p.Name}).");
        }
        p.Value = v == null ? null : type is 0xE7 or 0x63 ? Encoding.Unicode.GetString(v) : type is 0xA7 or 0x23 ? Encoding.Latin1.GetString(v) : v;
        return p;
    }
}

/// <summary>Reads a client message.</summary>
public class TdsIn(byte[] data, int pos)
{
    public byte[] Data = data;
    public int Pos = pos;
    public byte U8() => Data[Pos++];
    public int U16() { int v = BinaryPrimitives.ReadUInt16LittleEndian(Data.AsSpan(Pos)); Pos += 2; return v; }
    public int I32() { int v = BinaryPrimitives.ReadInt32LittleEndian(Data.AsSpan(Pos)); Pos += 4; return v; }
    public byte[] Bytes(int n) { var b = Data[Pos..(Pos + n)]; Pos += n; return b; }
    public string Str(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));

    public byte[] Plp()
    {
        if (BinaryPrimitives.ReadUInt64LittleEndian(Data.AsSpan(Pos)) == ulong.MaxValue) { Pos += 8; return null; }
        Pos += 8;
        var ms = new MemoryStream();
        for (int n; (n = I32()) != 0;) ms.Write(Bytes(n));
        return ms.ToArray();
    }
}

/// <summary>Builds a reply message token by token.</summary>
public class TdsOut
{
    readonly MemoryStream ms = new();
    public byte[] ToArray() => ms.ToArray();
    public void Raw(byte[] b) => ms.Write(b);
    public void U8(byte v) => ms.WriteByte(v);
    public void U16(int v) { U8((byte)v); U8((byte)(v >> 8)); }
    public void U16BE(int v) { U8((byte)(v >> 8)); U8((byte)v); }
    public void I32(int v) => Raw(BitConverter.GetBytes(v));
    public void BVarChar(string s) { U8((byte)s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { U16(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }

    public void Done(byte token, int status, long rows, int cmd = 0) { U8(token); U16(status); U16(cmd); Raw(BitConverter.GetBytes(rows)); }

    public void Error(SqlErr e)
    {
        const string server = "STANDIN";
        U8(0xAA); U16(4 + 1 + 1 + 2 + e.Message.Length * 2 + 1 + server.Length * 2 + 1 + 4);
        I32(e.Number); U8(1); U8(e.Class); UsVarChar(e.Message); BVarChar(server); U8(0); I32(1);
    }

    public void EnvChange(byte type, string now, string old)
    {
        U8(0xE3); U16(3 + (now.Length + old.Length) * 2); U8(type); BVarChar(now); BVarChar(old);
    }

    public void EnvChangeBytes(byte type, byte[] now, byte[] old)
    {
        U8(0xE3); U16(3 + now.Length + old.Length); U8(type); U8((byte)now.Length); Raw(now); U8((byte)old.Length); Raw(old);
    }

    /// <summary>A result set of int columns (INTN 4, nullable).</summary>
    public void Result(string[] cols, IEnumerable<object[]> rows)
    {
        U8(0x81); U16(cols.Length);
        foreach (var c in cols) { I32(0); U16(1); U8(0x26); U8(4); BVarChar(c); }
        foreach (var row in rows)
        {
            U8(0xD1);
            foreach (var v in row)
                if (v == null) U8(0); else { U8(4); I32(Convert.ToInt32(v)); }
        }
    }

    /// <summary>An OUTPUT parameter's value back, typed as the client sent it.</summary>
    public void ReturnValue(int ordinal, RpcParam p, object v)
    {
        U8(0xAC); U16(ordinal); BVarChar(p.Name); U8(1); I32(0); U16(0); Raw(p.TypeInfo);
        switch (p.TypeInfo[0])
        {
            case 0x26:
                int size = p.TypeInfo[1];
                if (v == null) U8(0); else { U8((byte)size); Raw(BitConverter.GetBytes(Convert.ToInt64(v))[..size]); }
                break;
            case 0x68: if (v == null) U8(0); else { U8(1); U8(Convert.ToBoolean(v) ? (byte)1 : (byte)0); } break;
            case 0x6D: if (v == null) U8(0); else { U8(8); Raw(BitConverter.GetBytes(Convert.ToDouble(v))); } break;
            default: throw new SqlErr(8016, $"The stand-in cannot return OUTPUT parameter {p.Name} of this type.");
        }
    }
}
