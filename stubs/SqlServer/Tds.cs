// Stand-in for SQL Server: the parts of TDS 7.4 ([MS-TDS]) that SqlClient uses here, read from
// requests (TdsReader) and written into responses (TdsWriter).
using System.Globalization;
using System.Text;
using MySqlConnector;

namespace SqlServerStandIn;

/// <summary>A parameter of an RPC request: its TYPE_INFO bytes are kept to answer in kind.</summary>
public class RpcParameter
{
    public string Name;
    public bool Output;
    public byte[] TypeInfo;
    public object Value;
}

public class TdsReader
{
    readonly byte[] data;
    int position;

    public TdsReader(byte[] data, int position)
    {
        this.data = data;
        this.position = position;
    }

    public bool End => position >= data.Length;
    public byte Byte() => data[position++];
    public ushort UShort() { ushort value = BitConverter.ToUInt16(data, position); position += 2; return value; }
    public byte[] Bytes(int count) { byte[] value = data[position..(position + count)]; position += count; return value; }
    public string Unicode(int characters) => Encoding.Unicode.GetString(Bytes(characters * 2));

    public RpcParameter Parameter()
    {
        RpcParameter parameter = new RpcParameter { Name = Unicode(Byte()) };
        parameter.Output = (Byte() & 0x01) != 0;
        int start = position;
        byte type = Byte();
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F:
                Byte();
                parameter.TypeInfo = data[start..position];
                int length = Byte();
                parameter.Value = length == 0 ? null : Fixed(type, Bytes(length));
                break;
            case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                ushort maxLength = UShort();
                Bytes(5);
                parameter.TypeInfo = data[start..position];
                byte[] text = maxLength == 0xFFFF ? Plp() : ShortLengthBytes();
                bool unicode = type == 0xE7 || type == 0xEF;
                parameter.Value = text == null ? null : unicode ? Encoding.Unicode.GetString(text) : Encoding.Latin1.GetString(text);
                break;
            default:
                // Only the nullable int, bit, float and datetime types and the four character
                // types are read here. Any other parameter type, such as decimal, varbinary or
                // datetime2, throws and ends the connection, where SQL Server would accept it.
                throw new NotSupportedException($"parameter type 0x{type:X2}");
        }
        return parameter;
    }

    byte[] ShortLengthBytes()
    {
        ushort length = UShort();
        return length == 0xFFFF ? null : Bytes(length);
    }

    byte[] Plp()
    {
        if (BitConverter.ToUInt64(data, position) == ulong.MaxValue) { position += 8; return null; }
        position += 8;
        MemoryStream value = new MemoryStream();
        for (int chunk; (chunk = BitConverter.ToInt32(Bytes(4))) != 0;)
        {
            value.Write(Bytes(chunk));
        }
        return value.ToArray();
    }

    static object Fixed(byte type, byte[] value)
    {
        switch (type)
        {
            case 0x68: return value[0] != 0;
            case 0x6D: return value.Length == 4 ? BitConverter.ToSingle(value) : BitConverter.ToDouble(value);
            case 0x6F: return TdsWriter.ToDateTime(value);
            default:
                return value.Length switch { 1 => value[0], 2 => BitConverter.ToInt16(value), 4 => BitConverter.ToInt32(value), _ => BitConverter.ToInt64(value) };
        }
    }
}

public class TdsWriter
{
    public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly DateTime Epoch = new DateTime(1900, 1, 1);

    readonly MemoryStream stream = new MemoryStream();

    public byte[] ToArray() => stream.ToArray();
    public void Byte(byte value) => stream.WriteByte(value);
    public void Bytes(byte[] value) => stream.Write(value);
    public void UShort(int value) => stream.Write(BitConverter.GetBytes((ushort)value));
    public void Int(int value) => stream.Write(BitConverter.GetBytes(value));
    public void Long(long value) => stream.Write(BitConverter.GetBytes(value));
    public void BVarChar(string value) { Byte((byte)value.Length); Bytes(Encoding.Unicode.GetBytes(value)); }
    public void UsVarChar(string value) { UShort(value.Length); Bytes(Encoding.Unicode.GetBytes(value)); }

    /// <summary>A token whose body starts with its length as a USHORT.</summary>
    public void Token(byte token, Action<TdsWriter> body)
    {
        TdsWriter inner = new TdsWriter();
        body(inner);
        byte[] bytes = inner.ToArray();
        Byte(token);
        UShort(bytes.Length);
        Bytes(bytes);
    }

    public void PreLoginResponse()
    {
        // VERSION, ENCRYPTION (0x02: not supported, so no TLS at all), INSTOPT and MARS.
        byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[] { 0 } };
        byte[] tokens = { 0x00, 0x01, 0x02, 0x04 };
        int offset = options.Length * 5 + 1;
        for (int index = 0; index < options.Length; index++)
        {
            Byte(tokens[index]);
            Byte((byte)(offset >> 8)); Byte((byte)offset);
            Byte(0); Byte((byte)options[index].Length);
            offset += options[index].Length;
        }
        Byte(0xFF);
        foreach (byte[] option in options) Bytes(option);
    }

    public void LoginAck(string database)
    {
        Token(0xE3, w => { w.Byte(1); w.BVarChar(database); w.BVarChar("master"); });
        Token(0xE3, w => { w.Byte(7); w.Byte(5); w.Bytes(Collation); w.Byte(0); });
        // Version and product name are fixed, so SqlClient's ServerVersion always shows the same
        // SQL Server version, whatever MariaDB runs.
        Token(0xAD, w => { w.Byte(1); w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); w.BVarChar("Microsoft SQL Server"); w.Bytes(new byte[] { 15, 0, 0x07, 0xD0 }); });
        Token(0xE3, w => { w.Byte(4); w.BVarChar("4096"); w.BVarChar("4096"); });
        DoneToken(Done, 0, 0, 0);
    }

    public void DoneToken(byte token, ushort status, ushort command, long rows)
    {
        Byte(token);
        UShort(status);
        UShort(command);
        Long(rows);
    }

    public void Error(int number, string message)
    {
        Token(0xAA, w => { w.Int(number); w.Byte(1); w.Byte(16); w.UsVarChar(message); w.BVarChar(""); w.BVarChar(""); w.Int(1); });
    }

    /// <summary>Writes the result set's columns and returns their TYPE_INFO, for its rows.</summary>
    public byte[][] ColumnMetadata(MySqlDataReader reader)
    {
        byte[][] types = new byte[reader.FieldCount][];
        Byte(0x81);
        UShort(reader.FieldCount);
        for (int index = 0; index < reader.FieldCount; index++)
        {
            types[index] = TypeInfoOf(reader.GetFieldType(index));
            Int(0);
            // Every column is marked nullable with user type 0, whatever the MariaDB column
            // allows.
            UShort(0x0001);
            Bytes(types[index]);
            BVarChar(reader.GetName(index));
        }
        return types;
    }

    public void Row(MySqlDataReader reader, byte[][] types)
    {
        Byte(0xD1);
        for (int index = 0; index < types.Length; index++)
        {
            Value(types[index], reader.IsDBNull(index) ? null : reader.GetValue(index));
        }
    }

    public void ReturnStatus(int status) { Byte(0x79); Int(status); }

    public void ReturnValue(int ordinal, RpcParameter parameter, object value)
    {
        Byte(0xAC);
        UShort(ordinal);
        BVarChar(parameter.Name);
        Byte(0x01);
        Int(0);
        UShort(0x0001);
        Bytes(parameter.TypeInfo);
        Value(parameter.TypeInfo, value);
    }

    /// <summary>
    /// Columns get only a handful of TDS types, unlike SQL Server, which sends each column's
    /// declared type. Smaller integers become int, and uint, long and ulong become bigint. Both
    /// float sizes become 8-byte float. Any other type, decimal and byte[] included, goes out as
    /// Unicode text, so SqlClient hands such columns back as strings.
    /// </summary>
    static byte[] TypeInfoOf(Type type)
    {
        if (type == typeof(bool)) return new byte[] { 0x68, 1 };
        if (type == typeof(sbyte) || type == typeof(byte) || type == typeof(short) || type == typeof(ushort) || type == typeof(int)) return new byte[] { 0x26, 4 };
        if (type == typeof(uint) || type == typeof(long) || type == typeof(ulong)) return new byte[] { 0x26, 8 };
        if (type == typeof(float) || type == typeof(double)) return new byte[] { 0x6D, 8 };
        if (type == typeof(DateTime)) return new byte[] { 0x6F, 8 };
        return new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 };
    }

    /// <summary>A value in the form that its TYPE_INFO gives.</summary>
    void Value(byte[] typeInfo, object value)
    {
        if (value is DBNull) value = null;
        switch (typeInfo[0])
        {
            case 0x26:
                Byte(value == null ? (byte)0 : typeInfo[1]);
                if (value != null) Bytes(BitConverter.GetBytes(Convert.ToInt64(value, CultureInfo.InvariantCulture))[..typeInfo[1]]);
                break;
            case 0x68:
                Byte(value == null ? (byte)0 : (byte)1);
                if (value != null) Byte(value is string flag ? (byte)(flag == "1" || flag.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1 : 0) : (byte)(Convert.ToInt64(value) != 0 ? 1 : 0));
                break;
            case 0x6D:
                Byte(value == null ? (byte)0 : typeInfo[1]);
                if (value != null) Bytes(typeInfo[1] == 4 ? BitConverter.GetBytes(Convert.ToSingle(value)) : BitConverter.GetBytes(Convert.ToDouble(value)));
                break;
            case 0x6F:
                Byte(value == null ? (byte)0 : (byte)8);
                if (value != null)
                {
                    DateTime moment = Convert.ToDateTime(value);
                    Int((moment.Date - Epoch).Days);
                    Int((int)Math.Min(25919999, Math.Round(moment.TimeOfDay.TotalMilliseconds * 0.3)));
                }
                break;
            default:
                ushort maxLength = BitConverter.ToUInt16(typeInfo, 1);
                bool unicode = typeInfo[0] == 0xE7 || typeInfo[0] == 0xEF;
                string text = value is DateTime date ? date.ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(value, CultureInfo.InvariantCulture);
                byte[] bytes = text == null ? null : unicode ? Encoding.Unicode.GetBytes(text) : Encoding.Latin1.GetBytes(text);
                if (maxLength == 0xFFFF)
                {
                    Long(bytes == null ? -1 : bytes.Length);
                    if (bytes != null && bytes.Length > 0) { Int(bytes.Length); Bytes(bytes); }
                    if (bytes != null) Int(0);
                }
                else
                {
                    if (bytes != null && bytes.Length > maxLength) bytes = bytes[..maxLength];
                    UShort(bytes == null ? 0xFFFF : bytes.Length);
                    if (bytes != null) Bytes(bytes);
                }
                break;
        }
    }

    public static DateTime ToDateTime(byte[] value)
    {
        return value.Length == 4
            ? Epoch.AddDays(BitConverter.ToUInt16(value)).AddMinutes(BitConverter.ToUInt16(value, 2))
            : Epoch.AddDays(BitConverter.ToInt32(value)).AddMilliseconds(BitConverter.ToUInt32(value, 4) / 0.3);
    }
}
