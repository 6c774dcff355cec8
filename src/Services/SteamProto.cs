/*
 * Encodes and decodes the protobuf wire format without a schema. To write, a caller passes a
 * callback to Build, which fills a fresh in-memory writer and returns its bytes. To read, a caller
 * loops on TryReadTag and, for each field number, calls the typed read with the returned wire type
 * or calls Skip. Both types share the varint and tag layouts and the wire type numbers 0, 1, 2 and
 * 5.
 */
using System.IO;
using System.Text;

namespace OpenSteam.Services;

/// <summary>Writes protobuf wire format (varint, 64-bit, length-delimited, 32-bit fields).</summary>
internal sealed class SteamProtoWriter
{
    /// <summary>
    /// Each writer owns its stream; Build makes a new writer on every call, so no output carries
    /// over between messages.
    /// </summary>
    private readonly MemoryStream _stream = new();

    public static byte[] Build(Action<SteamProtoWriter> write)
    {
        var writer = new SteamProtoWriter();
        write(writer);
        return writer._stream.ToArray();
    }

    /// <summary>
    /// Widening a uint to ulong never sign-extends, so the varint is the same as the one for a
    /// uint64 of the same value.
    /// </summary>
    public void WriteUInt32(int field, uint value) => WriteUInt64(field, value);

    // Negative int32 values are sign-extended to ten bytes, as protobuf encodes them.
    public void WriteInt32(int field, int value) => WriteUInt64(field, (ulong)(long)value);

    public void WriteUInt64(int field, ulong value)
    {
        WriteTag(field, 0);
        WriteVarint(value);
    }

    public void WriteBool(int field, bool value) => WriteUInt64(field, value ? 1UL : 0UL);

    public void WriteFixed64(int field, ulong value)
    {
        WriteTag(field, 1);
        // Wire type 1 takes eight raw bytes in BitConverter's machine byte order.
        _stream.Write(BitConverter.GetBytes(value));
    }

    public void WriteString(int field, string value) => WriteBytes(field, Encoding.UTF8.GetBytes(value));

    public void WriteBytes(int field, byte[] value)
    {
        WriteTag(field, 2);
        // The length prefix counts UTF-8 bytes, not characters: "é" is written as a length of 2
        // followed by two bytes.
        WriteVarint((ulong)value.Length);
        _stream.Write(value);
    }

    /// <summary>
    /// Field 2 with wire type 2 gives (2 &lt;&lt; 3) | 2 = 0x12.
    /// </summary>
    private void WriteTag(int field, int wireType) => WriteVarint((ulong)((field << 3) | wireType));

    private void WriteVarint(ulong value)
    {
        // Seven bits per byte, lowest first, with the high bit set while more bytes follow: 300 is
        // written as 0xAC 0x02.
        while (value >= 0x80)
        {
            _stream.WriteByte((byte)(value | 0x80));
            value >>= 7;
        }

        _stream.WriteByte((byte)value);
    }
}

/// <summary>Reads protobuf wire format; a read that runs past the end throws InvalidDataException.</summary>
internal sealed class SteamProtoReader(byte[] data)
{
    /// <summary>
    /// The cursor only moves forward, and only through Take.
    /// </summary>
    private int _position;

    public bool TryReadTag(out int field, out int wireType)
    {
        field = 0;
        wireType = 0;
        // False only at the exact end; a tag cut off part-way throws from Take instead.
        if (_position >= data.Length)
        {
            return false;
        }

        var tag = ReadRawVarint();
        // The low three bits are the wire type and the rest is the field number, so 0x12 reads as
        // field 2 with wire type 2.
        field = (int)(tag >> 3);
        wireType = (int)(tag & 7);
        return true;
    }

    public ulong ReadVarint(int wireType)
    {
        Expect(wireType, 0);
        return ReadRawVarint();
    }

    /// <summary>
    /// Any non-zero varint reads as true.
    /// </summary>
    public bool ReadBool(int wireType) => ReadVarint(wireType) != 0;

    public uint ReadFixed32(int wireType)
    {
        Expect(wireType, 5);
        return BitConverter.ToUInt32(Take(4));
    }

    public ulong ReadFixed64(int wireType)
    {
        Expect(wireType, 1);
        return BitConverter.ToUInt64(Take(8));
    }

    public byte[] ReadLengthDelimited(int wireType)
    {
        Expect(wireType, 2);
        // The checked cast makes a length above int.MaxValue throw OverflowException rather than
        // InvalidDataException; ToArray copies the bytes out of the input.
        return Take(checked((int)ReadRawVarint())).ToArray();
    }

    public string ReadString(int wireType) => Encoding.UTF8.GetString(ReadLengthDelimited(wireType));

    /// <summary>
    /// Skip consumes one field's value so that the next TryReadTag starts at the next tag. Group
    /// wire types 3 and 4 are not handled and throw.
    /// </summary>
    public void Skip(int wireType)
    {
        switch (wireType)
        {
            case 0: ReadRawVarint(); break;
            case 1: Take(8); break;
            case 2: Take(checked((int)ReadRawVarint())); break;
            case 5: Take(4); break;
            default: throw new InvalidDataException($"Unsupported protobuf wire type {wireType}.");
        }
    }

    private static void Expect(int wireType, int expected)
    {
        if (wireType != expected)
        {
            throw new InvalidDataException($"Protobuf wire type {wireType} where {expected} was expected.");
        }
    }

    private ulong ReadRawVarint()
    {
        ulong value = 0;
        // At most ten bytes are read (shifts 0 through 63); the tenth byte's bits beyond bit 64
        // are lost in the shift, and an eleventh continuation byte throws.
        for (var shift = 0; shift < 64; shift += 7)
        {
            var b = Take(1)[0];
            value |= (ulong)(b & 0x7F) << shift;
            if (b < 0x80)
            {
                return value;
            }
        }

        throw new InvalidDataException("Malformed protobuf varint.");
    }

    private ReadOnlySpan<byte> Take(int count)
    {
        if (count < 0 || _position + count > data.Length)
        {
            throw new InvalidDataException("Protobuf message ends early.");
        }

        // The span points into the caller's array without copying.
        var span = data.AsSpan(_position, count);
        _position += count;
        return span;
    }
}
