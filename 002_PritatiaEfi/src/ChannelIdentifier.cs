/*
 * Identifies a recorded channel by product, serial number, channel word and record id. It supports
 * value equality, a cached hash and a fixed 16-byte form. ToByteArray writes the same layout that
 * the byte-array constructor reads back.
 */
using System;
using System.IO;

namespace Pritatia.Efi;

public class ChannelIdentifier : IEquatable<ChannelIdentifier>
{
    /// <summary>
    /// The hash is computed once, on first use. This stays correct because all four properties are
    /// get-only.
    /// </summary>
    private bool _hashed;
    private int _hash;

    public ChannelIdentifier(ChannelIdentifier other)
    {
        Product = other.Product;
        Serial = other.Serial;
        Channel = other.Channel;
        RecordId = other.RecordId;
    }

    public byte[] ToByteArray()
    {
        // Layout, little-endian: byte 0 is zero, byte 1 the record id, bytes 2-3 the product,
        // bytes 4-7 the channel and bytes 8-15 the serial.
        byte[] data = new byte[16];
        BinaryWriter bw = new(new MemoryStream(data));

        bw.Write((byte)0);
        bw.Write(RecordId);
        bw.Write((ushort)Product);
        bw.Write(Channel);
        bw.Write((ulong)Serial);

        bw.Close();
        return data;
    }

    /// <summary>
    /// ONLY FOR LEGACY PACKET CONVERSION
    /// </summary>
    public ChannelIdentifier(byte[] buffer)
    {
        // Byte 0 is ignored. The buffer must hold at least 16 bytes, or the serial read throws.
        RecordId = buffer[1];
        Product = PritatiaBitConverter.ToProduct(BitConverter.ToUInt16(buffer, 2));
        Channel = BitConverter.ToUInt32(buffer, 4);
        Serial = new SerialNumber(BitConverter.ToUInt64(buffer, 8));
    }

    public ChannelIdentifier(Efi.Sdk.Products product, SerialNumber serial, uint channel, byte rec)
    {
        Product = product;
        Serial = serial;
        Channel = channel;
        RecordId = rec;
    }

    public override bool Equals(object obj)
    {
        bool result = false;

        if (obj is ChannelIdentifier other)
        {
            result = Equals(other);
        }

        return result;
    }

    public bool Equals(ChannelIdentifier other)
    {
        if (other == null)
        {
            return false;
        }

        return (RecordId == other.RecordId) &&
            (Product == other.Product) &&
            (Serial == other.Serial) &&
            (Channel == other.Channel);
    }

    public override int GetHashCode()
    {
        if (!_hashed)
        {
            // XORs the four fields together, so different identifiers can share a hash; Equals
            // then tells them apart.
            _hash = RecordId;
            _hash ^= (int)Channel;
            _hash ^= Serial.GetHashCode();
            _hash ^= (int)Product;
            _hashed = true;
        }

        return _hash;
    }

    public Efi.Sdk.Products Product { get; }
    public byte RecordId { get; }
    public Efi.SerialNumber Serial { get; }
    public uint Channel { get; }

    public override string ToString() => $"{Product}-{Serial}[{RecordId}]{ChannelBitConverter.ToString(Channel)}";
}
