// Stand-in for SQL Server, which can't run here: a small TDS 7.4 listener on 127.0.0.1 that runs the
// T-SQL it receives (SQL batches, and sp_executesql RPCs) on SQLite, rewritten by TSql.cs.
// It answers PRELOGIN without encryption, accepts any LOGIN7, and returns every result column as
// NVARCHAR(MAX) text. Dates are kept as 'yyyy-MM-dd HH:mm:ss' text.
//   dotnet SqlServerStandIn.dll <port> <database file> [T-SQL script ...]
// The scripts (the schema, then optional data) run only when the database file is new.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;
using SqlServerStandIn;

// Builds the SQLite database on first start, then accepts TDS connections and serves each on its
// own task with its own SQLite connection. Serve reads one whole client message and dispatches it
// by packet type to the prelogin, login, batch or RPC handlers. Those handlers write response
// tokens into a memory buffer, which Send splits into packets of the negotiated size. Run is
// shared by batches and RPCs: it rewrites each statement with TSql, executes it under dbLock and
// writes column metadata, rows and a DONE token for each statement.
int port = int.Parse(args[0]);
string dbPath = args[1];
string connStr = new SqliteConnectionStringBuilder { DataSource = dbPath, DefaultTimeout = 30 }.ToString();
object dbLock = new();
// This is checked before Open creates the file, so the scripts run only on a newly created
// database.
bool fresh = !File.Exists(dbPath);
using (var db = Open())
{
    if (fresh)
        foreach (var script in args.Skip(2))
            foreach (var batch in System.Text.RegularExpressions.Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$",
                         System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                foreach (var st in TSql.Statements(batch))
                {
                    using var cmd = db.CreateCommand();
                    cmd.CommandText = TSql.ToSqlite(st);
                    cmd.ExecuteNonQuery();
                }
}
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, database {dbPath}");
while (true)
{
    // Each client runs on a thread-pool task while the loop goes straight back to accepting, so
    // connections are served concurrently.
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Serve(client));
}

SqliteConnection Open()
{
    var c = new SqliteConnection(connStr);
    c.Open();
    // The last argument tells SQLite whether the function is deterministic: the time and date-add
    // functions are marked false, the conversions true.
    c.CreateFunction("tds_getdate", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), false);
    c.CreateFunction("tds_dateadd", (string unit, long n, object d) => AddDate(unit, n, d), false);
    c.CreateFunction("tds_convert", (string type, object v) => Convert(type, v, null), true);
    c.CreateFunction("tds_convert", (string type, object v, object style) => Convert(type, v, style), true);
    using var cmd = c.CreateCommand();
    // A connection waits up to 30000 ms for another connection's lock instead of failing at once.
    cmd.CommandText = "PRAGMA busy_timeout=30000";
    cmd.ExecuteNonQuery();
    return c;
}

static object? AddDate(string unit, long n, object d)
{
    // A non-text or unparsable date yields SQL NULL.
    if (d is not string s || !TryDate(s, out var dt)) return null;
    // Unlisted unit spellings leave the date unchanged. For example, "dd" with n = -3 moves the
    // date three days back.
    dt = unit switch { "day" or "dd" or "d" => dt.AddDays(n), "month" or "mm" => dt.AddMonths((int)n), "year" or "yy" => dt.AddYears((int)n), _ => dt };
    return dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
}

static bool TryDate(string s, out DateTime dt) =>
    DateTime.TryParseExact(s.Trim(), new[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd", "yyyyMMdd", "yyyy-MM-ddTHH:mm:ss" },
        CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);

// CONVERT/CAST: to text (numbers of a decimal column show six decimals, as decimal(18,6) does), to a date, or to a number.
static object? Convert(string type, object? v, object? style)
{
    if (v is null || v is DBNull) return null;
    // Matching is by substring, so "nvarchar", "nchar" and "ntext" take this branch too. For
    // example, a double 1.5 becomes "1.500000".
    if (type.Contains("char") || type.Contains("text"))
        return v switch { double d => d.ToString("F6", CultureInfo.InvariantCulture), _ => System.Convert.ToString(v, CultureInfo.InvariantCulture) };
    if (type.Contains("date"))
    {
        // Type "date" drops the time; any other type containing "date", such as "datetime", keeps
        // it.
        if (v is string s && TryDate(s, out var dt)) return dt.ToString(type == "date" ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        throw new InvalidOperationException("Conversion failed when converting date and/or time from character string.");
    }
    // Integers pass through double so text like "2.7" converts; ToInt64 then rounds it to 3.
    if (type is "int" or "bigint" or "smallint" or "bit") return System.Convert.ToInt64(System.Convert.ToDouble(v, CultureInfo.InvariantCulture));
    return System.Convert.ToDouble(v, CultureInfo.InvariantCulture);
}

void Serve(TcpClient client)
{
    using var _c = client;
    // Each client gets its own SQLite connection with the functions registered; dbLock in Run
    // still serializes statements across clients.
    using var db = Open();
    var net = client.GetStream();
    // Replies use 4096 until LOGIN7 asks for another size.
    int packetSize = 4096;
    try
    {
        while (true)
        {
            var (type, msg) = ReadMessage(net);
            // A null message means the peer closed the connection.
            if (msg == null) return;
            var o = new MemoryStream();
            var w = new BinaryWriter(o, Encoding.Unicode);
            switch (type)
            {
                case 0x12: Prelogin(w); break;
                case 0x10:
                    // LOGIN7 holds the requested packet size at body offset 8, after the length
                    // and TDS version. It is clamped, so 8000 stays 8000 and 100 becomes 512.
                    packetSize = Math.Clamp(BitConverter.ToInt32(msg, 8), 512, 32767);
                    Login(w, packetSize);
                    break;
                case 0x01:
                    {
                        // A batch starts with ALL_HEADERS, whose first 4 bytes give its total
                        // length; the UTF-16 text follows.
                        int h = BitConverter.ToInt32(msg, 0);
                        Run(db, Encoding.Unicode.GetString(msg, h, msg.Length - h), new(), w, false);
                        break;
                    }
                case 0x03: Rpc(db, msg, w); break;
                // An attention is acknowledged by a DONE with the attention bit 0x0020.
                case 0x06: Done(w, 0xFD, 0x0020, 0); break;
                // Any other packet type ends the connection.
                default: return;
            }
            Send(net, o.ToArray(), packetSize);
        }
    }
    catch (IOException) { }
    catch (SocketException) { }
}

static (int, byte[]?) ReadMessage(NetworkStream s)
{
    var body = new MemoryStream();
    var head = new byte[8];
    while (true)
    {
        if (!ReadAll(s, head)) return (0, null);
        // The big-endian length includes the 8-byte header, so 0x0100 means 248 body bytes.
        int len = (head[2] << 8) | head[3];
        var part = new byte[len - 8];
        if (!ReadAll(s, part)) return (0, null);
        body.Write(part);
        // Status bit 0x01 marks the end of the message. Earlier packet bodies are concatenated,
        // and the type comes from the last header.
        if ((head[1] & 0x01) != 0) return (head[0], body.ToArray());
    }
}

static bool ReadAll(NetworkStream s, byte[] b)
{
    int n = 0;
    while (n < b.Length)
    {
        int r = s.Read(b, n, b.Length - n);
        if (r == 0) return false;
        n += r;
    }
    return true;
}

static void Send(NetworkStream s, byte[] data, int packetSize)
{
    // Each packet holds at most packetSize − 8 data bytes. For example, 10000 bytes at size 4096
    // go out as 4088, 4088 and 1824.
    int max = packetSize - 8, off = 0;
    byte id = 1;
    // The do-while sends one packet even for empty data, so the client always gets an
    // end-of-message.
    do
    {
        int n = Math.Min(max, data.Length - off);
        bool last = off + n >= data.Length;
        var p = new byte[n + 8];
        // Type 0x04 is a tabular result. Status 1 marks the last packet, and the packet id counts
        // up from 1.
        p[0] = 0x04;
        p[1] = (byte)(last ? 1 : 0);
        p[2] = (byte)((n + 8) >> 8);
        p[3] = (byte)(n + 8);
        p[6] = id++;
        Array.Copy(data, off, p, 8, n);
        s.Write(p);
        off += n;
    } while (off < data.Length);
}

static void Prelogin(BinaryWriter w)
{
    // VERSION, ENCRYPTION = not supported, INSTOPT, THREADID, MARS = off
    byte[][] values = { new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, Array.Empty<byte>(), new byte[] { 0 } };
    // Each option header is 5 bytes (token, offset, length) and a 0xFF terminator follows, so data
    // starts at 5·5+1 = 26. Offsets and lengths are big-endian.
    int off = values.Length * 5 + 1;
    for (int i = 0; i < values.Length; i++)
    {
        w.Write((byte)i);
        w.Write((byte)(off >> 8)); w.Write((byte)off);
        w.Write((byte)(values[i].Length >> 8)); w.Write((byte)values[i].Length);
        off += values[i].Length;
    }
    w.Write((byte)0xFF);
    foreach (var v in values) w.Write(v);
}

static byte[] Collation() => new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 };

static void BVarChar(BinaryWriter w, string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

static void EnvChange(BinaryWriter w, byte type, byte[] now, byte[] was)
{
    w.Write((byte)0xE3);
    w.Write((ushort)(3 + now.Length + was.Length));
    w.Write(type);
    // Collation changes (type 7) give byte lengths; the other types give UTF-16 character counts,
    // so "calsavia" is 16 bytes with length 8.
    w.Write((byte)(type == 7 ? now.Length : now.Length / 2)); w.Write(now);
    w.Write((byte)(type == 7 ? was.Length : was.Length / 2)); w.Write(was);
}

static void Login(BinaryWriter w, int packetSize)
{
    EnvChange(w, 1, Encoding.Unicode.GetBytes("calsavia"), Encoding.Unicode.GetBytes("master"));
    EnvChange(w, 7, Collation(), Array.Empty<byte>());
    EnvChange(w, 4, Encoding.Unicode.GetBytes(packetSize.ToString()), Encoding.Unicode.GetBytes("4096"));
    const string prog = "Microsoft SQL Server";
    w.Write((byte)0xAD);
    // The length counts the interface byte, the TDS version, the name-length byte, the UTF-16 name
    // and the program version. A 20-character name gives 1+4+1+40+4 = 50.
    w.Write((ushort)(1 + 4 + 1 + prog.Length * 2 + 4));
    w.Write((byte)1);
    w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
    BVarChar(w, prog);
    w.Write(new byte[] { 16, 0, 0x07, 0xD0 });
    Done(w, 0xFD, 0, 0);
}

static void Done(BinaryWriter w, byte token, ushort status, long rows)
{
    // DONE, DONEPROC and DONEINPROC share this layout: token, status, current command, then an
    // 8-byte row count.
    w.Write(token);
    w.Write(status);
    w.Write((ushort)(token == 0xFD ? 0xC1 : 0xE0));
    w.Write(rows);
}

static void Error(BinaryWriter w, string text)
{
    var body = new MemoryStream();
    var b = new BinaryWriter(body, Encoding.Unicode);
    // The body holds error number 50000, state 1 and class 16, then the message with a 2-byte
    // character count.
    b.Write(50000); b.Write((byte)1); b.Write((byte)16);
    b.Write((ushort)text.Length); b.Write(Encoding.Unicode.GetBytes(text));
    BVarChar(b, "sqlserver-stand-in"); BVarChar(b, ""); b.Write(1);
    w.Write((byte)0xAA);
    // The token length is the body's byte length, which is why the body is built first.
    w.Write((ushort)body.Length);
    w.Write(body.ToArray());
}

// Runs each statement of the batch; inProc marks the results of an RPC (DONEINPROC). False when a statement failed.
bool Run(SqliteConnection db, string sql, Dictionary<string, object?> pars, BinaryWriter w, bool inProc)
{
    var statements = TSql.Statements(sql);
    byte done = (byte)(inProc ? 0xFF : 0xFD);
    // An empty batch still gets one DONE, so the reply is complete.
    if (statements.Count == 0) { Done(w, done, 0, 0); return true; }
    for (int s = 0; s < statements.Count; s++)
    {
        // DONE_MORE (0x01) is set on every statement but the last; 0x10 marks the row count as
        // valid.
        ushort more = (ushort)(s + 1 < statements.Count ? 0x01 : 0);
        string text = "";
        try
        {
            text = TSql.ToSqlite(statements[s]);
            lock (dbLock)
            {
                using var cmd = db.CreateCommand();
                cmd.CommandText = text;
                // Every parameter is bound to every statement of the batch, with null bound as
                // DBNull.
                foreach (var (name, value) in pars) cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
                using var r = cmd.ExecuteReader();
                // A statement without result columns sends only a DONE with the affected-row
                // count.
                if (r.FieldCount == 0) { Done(w, done, (ushort)(0x10 | more), r.RecordsAffected); continue; }
                // Rows are buffered, so a failure while reading them leaves only the error in the
                // reply, with no metadata or rows of this statement.
                var rows = new MemoryStream();
                var rw = new BinaryWriter(rows, Encoding.Unicode);
                long count = 0;
                while (r.Read())
                {
                    rw.Write((byte)0xD1);
                    for (int i = 0; i < r.FieldCount; i++) Plp(rw, Text(r.GetValue(i)));
                    count++;
                }
                ColMetadata(w, Enumerable.Range(0, r.FieldCount).Select(r.GetName).ToList());
                w.Write(rows.ToArray());
                Done(w, done, (ushort)(0x10 | more), count);
            }
        }
        catch (Exception e) when (e is SqliteException or InvalidOperationException or FormatException or InvalidCastException)
        {
            Console.Error.WriteLine($"stand-in: {e.Message}\n  {text}");
            Error(w, e.Message);
            // DONE_ERROR (0x02) follows the error, and the rest of the batch is not run.
            Done(w, done, 0x02, 0);
            return false;
        }
    }
    return true;
}

// Doubles use round-trip format so no digits are lost, and blobs become upper-case hexadecimal.
static string? Text(object v) => v switch
{
    DBNull => null,
    double d => d.ToString("R", CultureInfo.InvariantCulture),
    byte[] b => System.Convert.ToHexString(b),
    _ => System.Convert.ToString(v, CultureInfo.InvariantCulture),
};

static void ColMetadata(BinaryWriter w, List<string> names)
{
    w.Write((byte)0x81);
    w.Write((ushort)names.Count);
    foreach (var n in names)
    {
        // Each column has user type 0, the nullable flag 0x0001, and NVARCHAR (0xE7) with max
        // length 0xFFFF, which makes it NVARCHAR(MAX) sent as PLP.
        w.Write(0u);
        w.Write((ushort)0x0001);
        w.Write((byte)0xE7);
        w.Write((ushort)0xFFFF);
        w.Write(Collation());
        BVarChar(w, n);
    }
}

static void Plp(BinaryWriter w, string? s)
{
    if (s == null) { w.Write(ulong.MaxValue); return; }
    var b = Encoding.Unicode.GetBytes(s);
    // The value goes out as one chunk: total length, chunk length, the bytes, then a zero
    // terminator. "ab" gives 4, 4, four bytes, 0; an empty string writes 0 and the terminator
    // only.
    w.Write((ulong)b.Length);
    if (b.Length > 0) { w.Write((uint)b.Length); w.Write(b); }
    w.Write(0u);
}

// RPC: sp_executesql with @stmt, @params and the parameters that the project's code sends.
void Rpc(SqliteConnection db, byte[] msg, BinaryWriter w)
{
    var r = new BinaryReader(new MemoryStream(msg), Encoding.Unicode);
    r.BaseStream.Position = BitConverter.ToInt32(msg, 0);
    ushort nameLen = r.ReadUInt16();
    // 0xFFFF means a numeric procedure id follows; id 10 is sp_executesql, and any other id
    // becomes "?", which is refused below.
    string proc = nameLen == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : Encoding.Unicode.GetString(r.ReadBytes(nameLen * 2));
    r.ReadUInt16();
    var values = new List<(string, object?)>();
    bool ok;
    try
    {
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            // Each parameter is a B_VARCHAR name, a skipped status byte, then the typed value.
            string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            r.ReadByte();
            values.Add((name, Value(r)));
        }
        if (!proc.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase)) throw new InvalidOperationException("Only sp_executesql is supported: " + proc);
        // The first value is @stmt and the second @params; the rest bind by their names, @
        // included.
        var pars = values.Skip(2).ToDictionary(v => v.Item1, v => v.Item2);
        ok = Run(db, (string)values[0].Item2!, pars, w, true);
    }
    catch (InvalidOperationException e)
    {
        Error(w, e.Message);
        ok = false;
    }
    // RETURNSTATUS 0 and DONEPROC end the reply, with DONE_ERROR set on failure.
    w.Write((byte)0x79); w.Write(0);
    Done(w, 0xFE, (ushort)(ok ? 0 : 0x02), 0);
}

static object? Value(BinaryReader r)
{
    byte type = r.ReadByte();
    switch (type)
    {
        case 0xE7: case 0xA7: case 0xEF: case 0xAF:
            {
                // TYPE_INFO for these types is a 2-byte max length, then a 5-byte collation that
                // is skipped.
                ushort max = r.ReadUInt16();
                r.ReadBytes(5);
                var enc = type is 0xE7 or 0xEF ? Encoding.Unicode : Encoding.Latin1;
                if (max != 0xFFFF)
                {
                    ushort len = r.ReadUInt16();
                    return len == 0xFFFF ? null : enc.GetString(r.ReadBytes(len));
                }
                // Max length 0xFFFF means PLP: a total length (all ones for null), then
                // length-prefixed chunks until a zero chunk.
                ulong total = r.ReadUInt64();
                if (total == ulong.MaxValue) return null;
                var data = new MemoryStream();
                for (uint chunk = r.ReadUInt32(); chunk != 0; chunk = r.ReadUInt32()) data.Write(r.ReadBytes((int)chunk));
                return enc.GetString(data.ToArray());
            }
        case 0x63:
            {
                // NTEXT, which SqlClient sends for a long statement: max length, collation, length, text
                r.ReadBytes(9);
                int len = r.ReadInt32();
                return len == -1 ? null : Encoding.Unicode.GetString(r.ReadBytes(len));
            }
        case 0x26: case 0x68:
            {
                // The first byte is the TYPE_INFO max length and the second the actual length; 0
                // is null, and the length picks the integer width.
                r.ReadByte();
                byte len = r.ReadByte();
                return len switch { 0 => null, 1 => r.ReadByte(), 2 => r.ReadInt16(), 4 => r.ReadInt32(), _ => r.ReadInt64() };
            }
        case 0x6D:
            {
                r.ReadByte();
                byte len = r.ReadByte();
                return len switch { 0 => null, 4 => (double)r.ReadSingle(), _ => r.ReadDouble() };
            }
        case 0x6A: case 0x6C:
            {
                // The precision is skipped; the length includes the sign byte.
                r.ReadByte(); r.ReadByte();
                byte scale = r.ReadByte(), len = r.ReadByte();
                if (len == 0) return null;
                bool positive = r.ReadByte() == 1;
                var mag = new System.Numerics.BigInteger(r.ReadBytes(len - 1), isUnsigned: true);
                // The magnitude is little-endian: 12345 with scale 2 gives 123.45, negated when
                // the sign byte is 0.
                double v = (double)mag / Math.Pow(10, scale);
                return positive ? v : -v;
            }
        // Rpc catches this and sends an error reply.
        default: throw new InvalidOperationException($"Parameter type 0x{type:X2} is not supported by the stand-in");
    }
}
