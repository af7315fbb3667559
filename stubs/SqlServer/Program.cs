// Stand-in for SQL Server, for running and testing SynoLia on a machine without it.
// A small server on 127.0.0.1 that speaks the part of the TDS 7.4 protocol that System.Data.SqlClient uses here:
// pre-login (no encryption), login, RPC calls of stored procedures and the parameter discovery of
// SqlCommandBuilder.DeriveParameters. Every procedure call is handed to MariaDB as CALL name(...), its parameters
// matched by name to the procedure's own (@X is p_X); rows, counts and errors all come from MariaDB.
// Usage: SqlServer <port> "<MySqlConnector connection string of the MariaDB database>"
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using MySqlConnector;

var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + args[0]);
while (true)
{
    TcpClient client = listener.AcceptTcpClient();
    new Thread(() => new TdsSession(client, args[1]).Run()) { IsBackground = true }.Start();
}

/// <summary>An error that reaches the client as an ERROR token, as SQL Server would send it.</summary>
class TdsError(int number, string message) : Exception(message)
{
    public int Number { get; } = number;
}

class TdsSession(TcpClient client, string mariaDb)
{
    const byte Prelogin = 0x12, Login7 = 0x10, Rpc = 0x03, Attention = 0x06, Reply = 0x04;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // Latin1_General_CI_AS
    readonly Stream stream = client.GetStream();
    int packetSize = 4096;
    byte packetId;

    public void Run()
    {
        try
        {
            byte type;
            byte[] message;
            while ((message = ReadMessage(out type)) != null)
            {
                var w = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                if (type == Prelogin) WritePreloginReply(w);
                else if (type == Login7) WriteLoginReply(w, message);
                else if (type == Rpc) WriteRpcReply(w, message);
                else if (type == Attention) WriteDone(w, 0xFD, 0x20, 0, 0);
                else
                {
                    // This stub answers anything other than prelogin, login, RPC or attention,
                    // such as a plain SQL batch, with error 2812, whereas SQL Server runs the
                    // batch.
                    WriteError(w, 2812, "Only stored procedure calls are supported.", "");
                    WriteDone(w, 0xFD, 0x02, 0, 0);
                }
                Send(((MemoryStream)w.BaseStream).ToArray());
            }
        }
        catch (IOException) { }
        finally { client.Close(); }
    }

    // A message may span packets; the last one has the end-of-message bit. The reset bits of a pooled
    // connection need no work: every call runs on its own pooled MariaDB connection.
    byte[] ReadMessage(out byte type)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        type = 0;
        while (true)
        {
            if (!ReadExactly(header)) return null;
            type = header[0];
            var payload = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadExactly(payload)) return null;
            message.Write(payload);
            if ((header[1] & 0x01) != 0) return message.ToArray();
        }
    }

    bool ReadExactly(byte[] buffer)
    {
        try { stream.ReadExactly(buffer); return true; }
        catch (EndOfStreamException) { return false; }
    }

    void Send(byte[] data)
    {
        int chunk = packetSize - 8, offset = 0;
        do
        {
            int length = Math.Min(chunk, data.Length - offset);
            bool last = offset + length == data.Length;
            stream.Write(new byte[] { Reply, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 });
            stream.Write(data, offset, length);
            offset += length;
        } while (offset < data.Length);
        stream.Flush();
    }

    static void WritePreloginReply(BinaryWriter w)
    {
        // options VERSION, ENCRYPTION (2: not supported), INSTOPT and MARS (off), each: token, offset, length (big-endian)
        byte[][] values = { new byte[] { 15, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
        byte[] tokens = { 0x00, 0x01, 0x02, 0x04 };
        int offset = tokens.Length * 5 + 1;
        for (int i = 0; i < tokens.Length; i++)
        {
            w.Write(new byte[] { tokens[i], (byte)(offset >> 8), (byte)offset, 0, (byte)values[i].Length });
            offset += values[i].Length;
        }
        w.Write((byte)0xFF);
        foreach (byte[] value in values) w.Write(value);
    }

    void WriteLoginReply(BinaryWriter w, byte[] login)
    {
        // The stub never checks the user name or password in the login record, so every login
        // succeeds, unlike SQL Server, which rejects a login that fails authentication.
        string database = new MySqlConnectionStringBuilder(mariaDb).Database;
        int requested = BitConverter.ToInt32(login, 8);
        WriteToken(w, 0xE3, t => { t.Write((byte)1); BVarChar(t, database); BVarChar(t, "master"); });
        WriteToken(w, 0xE3, t => { t.Write((byte)7); t.Write((byte)5); t.Write(Collation); t.Write((byte)0); });
        WriteToken(w, 0xAD, t =>
        {
            t.Write((byte)1);
            t.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });   // TDS 7.4
            BVarChar(t, "SqlServer stand-in");
            t.Write(new byte[] { 15, 0, 0, 0 });
        });
        WriteToken(w, 0xE3, t => { t.Write((byte)4); BVarChar(t, requested.ToString()); BVarChar(t, packetSize.ToString()); });
        WriteDone(w, 0xFD, 0, 0, 0);
        packetSize = requested;
    }

    void WriteRpcReply(BinaryWriter w, byte[] request)
    {
        var reader = new BinaryReader(new MemoryStream(request), Encoding.Unicode);
        reader.BaseStream.Position = reader.ReadInt32();   // past ALL_HEADERS
        int nameLength = reader.ReadUInt16();
        string name = nameLength == 0xFFFF ? "#" + reader.ReadUInt16() : Encoding.Unicode.GetString(reader.ReadBytes(nameLength * 2));
        // Any schema or database prefix is dropped and only the last part names the MariaDB
        // procedure, whereas SQL Server resolves the qualified name.
        name = name.Substring(name.LastIndexOf('.') + 1).Trim('[', ']');
        reader.ReadUInt16();   // option flags
        try
        {
            var sent = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            while (reader.BaseStream.Position < request.Length && request[reader.BaseStream.Position] != 0xFF)
            {
                string parameter = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2)).TrimStart('@');
                reader.ReadByte();   // status flags
                sent[parameter] = ReadValue(reader);
            }
            using var connection = new MySqlConnection(mariaDb);
            connection.Open();
            if (name.StartsWith("sp_procedure_params", StringComparison.OrdinalIgnoreCase))
                WriteParameterRows(w, connection, Convert.ToString(sent["procedure_name"]));
            else
                WriteCall(w, connection, name, sent);
            // The return status is always 0 and no OUTPUT parameter values are sent back, whereas
            // SQL Server returns the procedure's RETURN value and the values of its output
            // parameters.
            w.Write((byte)0x79);
            w.Write(0);   // return status
            WriteDone(w, 0xFE, 0, 0, 0);
        }
        catch (Exception e)
        {
            w.BaseStream.SetLength(0);
            // A MariaDB error keeps MariaDB's own error number, which does not follow SQL Server's
            // numbering, so code that tests SqlException.Number sees different numbers here.
            WriteError(w, e is TdsError error ? error.Number : e is MySqlException mariaDbError ? mariaDbError.Number : 50000, e.Message, name);
            WriteDone(w, 0xFE, 0x02, 0, 0);
        }
    }

    static object ReadValue(BinaryReader r)
    {
        byte type = r.ReadByte();
        switch (type)
        {
            case 0x26:   // INTN
            case 0x68:   // BITN
            case 0x6D:   // FLTN
            case 0x6F:   // DATETIMN
                {
                    r.ReadByte();
                    int length = r.ReadByte();
                    if (length == 0) return null;
                    if (type == 0x68) return r.ReadByte() != 0;
                    if (type == 0x6D) return length == 4 ? r.ReadSingle() : r.ReadDouble();
                    if (type == 0x6F)
                        return length == 4
                            ? new DateTime(1900, 1, 1).AddDays(r.ReadUInt16()).AddMinutes(r.ReadUInt16())
                            : new DateTime(1900, 1, 1).AddDays(r.ReadInt32()).AddMilliseconds(Math.Round(r.ReadUInt32() * 10 / 3.0));
                    return length == 1 ? r.ReadByte() : length == 2 ? r.ReadInt16() : length == 4 ? r.ReadInt32() : (object)r.ReadInt64();
                }
            case 0x6A:   // DECIMALN
            case 0x6C:   // NUMERICN
                {
                    r.ReadByte();
                    r.ReadByte();
                    byte scale = r.ReadByte();
                    int length = r.ReadByte();
                    if (length == 0) return null;
                    bool negative = r.ReadByte() == 0;
                    byte[] magnitude = new byte[16];
                    r.Read(magnitude, 0, length - 1);
                    return new decimal(BitConverter.ToInt32(magnitude, 0), BitConverter.ToInt32(magnitude, 4), BitConverter.ToInt32(magnitude, 8), negative, scale);
                }
            case 0x2A:   // DATETIME2N
                {
                    byte scale = r.ReadByte();
                    int length = r.ReadByte();
                    if (length == 0) return null;
                    byte[] bytes = new byte[8];
                    r.Read(bytes, 0, length - 3);
                    long time = BitConverter.ToInt64(bytes, 0);
                    int days = r.ReadUInt16() | r.ReadByte() << 16;
                    return new DateTime(1, 1, 1).AddDays(days).AddTicks(time * (long)Math.Pow(10, 7 - scale));
                }
            case 0xE7:   // NVARCHAR
            case 0xEF:   // NCHAR
            case 0xA7:   // VARCHAR
            case 0xAF:   // CHAR
                {
                    Encoding encoding = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.Latin1;
                    int maxLength = r.ReadUInt16();
                    r.ReadBytes(5);   // collation
                    if (maxLength != 0xFFFF)
                    {
                        int length = r.ReadUInt16();
                        return length == 0xFFFF ? null : encoding.GetString(r.ReadBytes(length));
                    }
                    if (r.ReadUInt64() == ulong.MaxValue) return null;
                    var text = new MemoryStream();
                    for (int chunk = r.ReadInt32(); chunk != 0; chunk = r.ReadInt32()) text.Write(r.ReadBytes(chunk));
                    return encoding.GetString(text.ToArray());
                }
            default:
                // Parameter types other than those above, such as varbinary, uniqueidentifier or
                // money, are refused with error 8016, while SQL Server accepts them.
                throw new TdsError(8016, "The stand-in does not take parameters of TDS type 0x" + type.ToString("X2") + ".");
        }
    }

    /// <summary>The procedure's parameters from information_schema, in order; null when there is no such procedure.</summary>
    static List<ProcedureParameter> ProcedureParameters(MySqlConnection connection, string procedure)
    {
        using var command = new MySqlCommand(
            "SELECT p.PARAMETER_NAME, p.PARAMETER_MODE, p.DATA_TYPE, p.DTD_IDENTIFIER, p.CHARACTER_MAXIMUM_LENGTH, p.NUMERIC_PRECISION, p.NUMERIC_SCALE " +
            "FROM information_schema.ROUTINES r LEFT JOIN information_schema.PARAMETERS p " +
            "ON p.SPECIFIC_SCHEMA = r.ROUTINE_SCHEMA AND p.SPECIFIC_NAME = r.ROUTINE_NAME " +
            "WHERE r.ROUTINE_SCHEMA = DATABASE() AND r.ROUTINE_TYPE = 'PROCEDURE' AND r.ROUTINE_NAME = @procedure " +
            "ORDER BY p.ORDINAL_POSITION", connection);
        command.Parameters.AddWithValue("@procedure", MariaDbName(procedure));
        using var reader = command.ExecuteReader();
        var rows = new List<ProcedureParameter>();
        while (reader.Read())
        {
            var values = new object[reader.FieldCount];
            reader.GetValues(values);
            rows.Add(new ProcedureParameter(values));
        }
        if (rows.Count == 0) return null;
        return rows.Where(row => row.Name != null).ToList();
    }

    /// <summary>MariaDB names have at most 64 characters: a longer procedure name is cut to its first 64.</summary>
    static string MariaDbName(string name) => name.Length > 64 ? name.Substring(0, 64) : name;

    /// <summary>The T-SQL name of a MariaDB parameter: p_X is @X.</summary>
    static string TsqlName(string name) => name.StartsWith("p_") ? name.Substring(2) : name;

    /// <summary>The rows that sp_procedure_params_100_managed gives DeriveParameters: the return value, then each parameter.</summary>
    static void WriteParameterRows(BinaryWriter w, MySqlConnection connection, string procedure)
    {
        var rows = new List<object[]>();
        var parameters = ProcedureParameters(connection, procedure);
        if (parameters != null)
        {
            rows.Add(new object[] { "@RETURN_VALUE", (short)4, (short)8, null, (short)10, (short)0, null });
            foreach (var p in parameters)
            {
                short type = p.DataType switch
                {
                    "bigint" => 0,
                    "bit" => 2,
                    "tinyint" => (short)(p.Dtd == "tinyint(1)" ? 2 : 16),
                    "smallint" => 16,
                    "int" or "mediumint" => 8,
                    "decimal" => 5,
                    "double" or "float" => 6,
                    "date" or "datetime" or "timestamp" => 4,
                    _ => 12,   // NVarChar
                };
                short direction = p.Mode == "OUT" ? (short)3 : p.Mode == "INOUT" ? (short)2 : (short)1;
                object length = p.CharLength == null ? null : (object)(int)(p.CharLength > 4000 ? 0 : p.CharLength);
                rows.Add(new object[] { "@" + TsqlName(p.Name), direction, type, length, (short)(p.Precision ?? 0), (short)(p.Scale ?? 0), null });
            }
        }
        string[] names = { "PARAMETER_NAME", "PARAMETER_TYPE", "MANAGED_DATA_TYPE", "CHARACTER_MAXIMUM_LENGTH", "NUMERIC_PRECISION", "NUMERIC_SCALE", "SS_DATETIME_PRECISION" };
        Type[] types = { typeof(string), typeof(short), typeof(short), typeof(int), typeof(short), typeof(short), typeof(int) };
        WriteResultSet(w, names, types, new byte[names.Length], rows);
    }

    static void WriteCall(BinaryWriter w, MySqlConnection connection, string procedure, Dictionary<string, object> sent)
    {
        var parameters = ProcedureParameters(connection, procedure)
            ?? throw new TdsError(2812, "Could not find stored procedure '" + procedure + "'.");
        foreach (string name in sent.Keys)
        {
            if (!parameters.Any(p => string.Equals(TsqlName(p.Name), name, StringComparison.OrdinalIgnoreCase)))
                throw new TdsError(8145, "@" + name + " is not a parameter for procedure " + procedure + ".");
        }
        using var command = new MySqlCommand("CALL `" + MariaDbName(procedure).Replace("`", "``") + "`(" + string.Join(", ", parameters.Select((p, i) => "@a" + i)) + ")", connection);
        for (int i = 0; i < parameters.Count; i++)
        {
            if (!sent.TryGetValue(TsqlName(parameters[i].Name), out object value))
                throw new TdsError(201, "Procedure or function '" + procedure + "' expects parameter '@" + TsqlName(parameters[i].Name) + "', which was not supplied.");
            command.Parameters.AddWithValue("@a" + i, value ?? DBNull.Value);
        }

        using var reader = command.ExecuteReader();
        do
        {
            if (reader.FieldCount == 0) continue;
            var schema = reader.GetColumnSchema();
            string[] names = schema.Select(c => c.ColumnName).ToArray();
            Type[] types = schema.Select(c => TdsType(c.DataType)).ToArray();
            byte[] scales = schema.Select(c => (byte)(c.NumericScale ?? 0)).ToArray();
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var values = new object[reader.FieldCount];
                reader.GetValues(values);
                rows.Add(values);
            }
            WriteResultSet(w, names, types, scales, rows);
        } while (reader.NextResult());
        if (reader.RecordsAffected >= 0) WriteDone(w, 0xFF, 0x11, 0, reader.RecordsAffected);
    }

    /// <summary>The type a MariaDB column is sent as: bit, smallint, int, bigint, float, decimal, datetime or nvarchar(max).</summary>
    static Type TdsType(Type type)
    {
        if (type == typeof(bool) || type == typeof(short) || type == typeof(long) || type == typeof(double) || type == typeof(decimal) || type == typeof(DateTime)) return type;
        if (type == typeof(sbyte) || type == typeof(byte) || type == typeof(ushort) || type == typeof(int)) return typeof(int);
        if (type == typeof(uint) || type == typeof(ulong)) return typeof(long);
        if (type == typeof(float)) return typeof(double);
        return typeof(string);
    }

    static void WriteResultSet(BinaryWriter w, string[] names, Type[] types, byte[] scales, List<object[]> rows)
    {
        w.Write((byte)0x81);   // COLMETADATA
        w.Write((ushort)names.Length);
        for (int i = 0; i < names.Length; i++)
        {
            w.Write(0);               // user type
            w.Write((ushort)0x0001);  // nullable
            Type t = types[i];
            if (t == typeof(bool)) w.Write(new byte[] { 0x68, 1 });
            else if (t == typeof(short)) w.Write(new byte[] { 0x26, 2 });
            else if (t == typeof(int)) w.Write(new byte[] { 0x26, 4 });
            else if (t == typeof(long)) w.Write(new byte[] { 0x26, 8 });
            else if (t == typeof(double)) w.Write(new byte[] { 0x6D, 8 });
            else if (t == typeof(decimal)) w.Write(new byte[] { 0x6A, 17, 38, scales[i] });
            else if (t == typeof(DateTime)) w.Write(new byte[] { 0x6F, 8 });
            else { w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Collation); }
            BVarChar(w, names[i]);
        }
        foreach (object[] row in rows)
        {
            w.Write((byte)0xD1);   // ROW
            for (int i = 0; i < row.Length; i++) WriteColumnValue(w, types[i], scales[i], row[i]);
        }
        WriteDone(w, 0xFF, 0x11, 0xC1, rows.Count);
    }

    static void WriteColumnValue(BinaryWriter w, Type t, byte scale, object value)
    {
        if (value == null || value is DBNull)
        {
            if (t == typeof(string)) w.Write(ulong.MaxValue);
            else w.Write((byte)0);
            return;
        }
        if (t == typeof(string))
        {
            byte[] text = Encoding.Unicode.GetBytes(value is byte[] bytes ? Encoding.UTF8.GetString(bytes) : Convert.ToString(value, CultureInfo.InvariantCulture));
            w.Write((ulong)text.Length);
            if (text.Length > 0) { w.Write(text.Length); w.Write(text); }
            w.Write(0);
        }
        else if (t == typeof(DateTime))
        {
            DateTime date = (DateTime)value;
            w.Write((byte)8);
            w.Write((date.Date - new DateTime(1900, 1, 1)).Days);
            w.Write((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
        }
        else if (t == typeof(decimal))
        {
            decimal number = decimal.Round(Convert.ToDecimal(value), scale);
            var magnitude = BigInteger.Abs(new BigInteger(number * (decimal)Math.Pow(10, scale)));
            byte[] bytes = new byte[16];
            magnitude.TryWriteBytes(bytes, out _, isUnsigned: true);
            w.Write((byte)17);
            w.Write((byte)(number < 0 ? 0 : 1));
            w.Write(bytes);
        }
        else
        {
            object converted = Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
            byte[] bytes = converted switch
            {
                bool b => new[] { (byte)(b ? 1 : 0) },
                short s => BitConverter.GetBytes(s),
                int n => BitConverter.GetBytes(n),
                long l => BitConverter.GetBytes(l),
                _ => BitConverter.GetBytes((double)converted),
            };
            w.Write((byte)bytes.Length);
            w.Write(bytes);
        }
    }

    static void WriteDone(BinaryWriter w, byte token, ushort status, ushort command, long count)
    {
        w.Write(token);
        w.Write(status);
        w.Write(command);
        w.Write(count);
    }

    static void WriteError(BinaryWriter w, int number, string message, string procedure)
    {
        WriteToken(w, 0xAA, t =>
        {
            t.Write(number);
            t.Write((byte)1);    // state
            t.Write((byte)16);   // class: an error the caller sees as SqlException
            t.Write((ushort)message.Length);
            t.Write(Encoding.Unicode.GetBytes(message));
            BVarChar(t, "");
            BVarChar(t, procedure);
            t.Write(1);          // line
        });
    }

    static void WriteToken(BinaryWriter w, byte token, Action<BinaryWriter> body)
    {
        var t = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
        body(t);
        byte[] bytes = ((MemoryStream)t.BaseStream).ToArray();
        w.Write(token);
        w.Write((ushort)bytes.Length);
        w.Write(bytes);
    }

    static void BVarChar(BinaryWriter w, string text)
    {
        w.Write((byte)text.Length);
        w.Write(Encoding.Unicode.GetBytes(text));
    }
}

/// <summary>One parameter of a MariaDB procedure, as information_schema.PARAMETERS gives it.</summary>
class ProcedureParameter(object[] values)
{
    public string Name => values[0] as string;
    public string Mode => values[1] as string;
    public string DataType => values[2] as string;
    public string Dtd => values[3] as string;
    public long? CharLength => values[4] is DBNull ? null : Convert.ToInt64(values[4]);
    public long? Precision => values[5] is DBNull ? null : Convert.ToInt64(values[5]);
    public long? Scale => values[6] is DBNull ? null : Convert.ToInt64(values[6]);
}
