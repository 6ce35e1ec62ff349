/*
 * Parses a channel stream header in its constructor and exposes its fields, leaving value decoding
 * to subclasses through Read. The header bytes must be read in the order the channel stream writer
 * produces them. ReadStatus then lets subclasses read the optional status that follows each value.
 */
using System;
using System.IO;
using Pritatia.Efi.IO;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Datalog.Charts.Channels.IO;

public abstract class ChannelStreamReader<T> : CoreTypeReader
{
    public abstract T Read(out int status);

    public DatalogChannelSourceIdentifier SrcId { get; }
    public PritatiaUUID SourceProduct { get; }
    public bool BigEndian { get; }
    public bool TimeSeries { get; }
    public CoreTypes Type { get; }
    public byte Version { get; }
    public bool HasStatus { get; }
    public bool HasStrings { get; }
    public bool HasPreferences { get; }
    public uint ChannelId { get; }

    public ChannelStreamReader(Stream input) : base(input)
    {
        ChannelId = ReadUInt32();
        SourceProduct = ReadUUID();
        Version = (byte)input.ReadByte();
        // The flag bits share the version byte. For 0x90, bits 7 and 4 are set, so TimeSeries and
        // HasStatus are true and BigEndian is false.
        BigEndian = ((1 << ChannelStreamFormat.EndianessBitPosition) & Version) != 0;
        HasStatus = ((1 << ChannelStreamFormat.StatusPresentBitPosition) & Version) != 0;
        HasStrings = ((1 << ChannelStreamFormat.StringTablePresentBitPosition) & Version) != 0;
        HasPreferences = ((1 << ChannelStreamFormat.PreferencePresentBitPosition) & Version) != 0;
        TimeSeries = ((1 << ChannelStreamFormat.StreamTypeBitPosition) & Version) != 0;
        // Only the low two bits remain as the version, so 0x90 becomes 0.
        Version = (byte)(Version & 0x03);
        Type = PritatiaBitConverter.ToPritatiaType((byte)input.ReadByte());
        ushort recordId = ReadUInt16();
        FirmwareVersion fw = ReadFirmwareVersion();

        // If TryGetProductInfo fails, the identifier falls back to Products.Invalid and
        // SerialNumber.Default, keeping the same firmware and record id.
        if(SourceProduct.TryGetProductInfo(out Products product,
               out SerialNumber serial))
        {
            SrcId = new DatalogChannelSourceIdentifier(product,fw,serial, recordId,0);
        }
        else
        {
            // if we can't read this, we're in BIG trouble
            SrcId = new DatalogChannelSourceIdentifier(Products.Invalid, fw, SerialNumber.Default, recordId, 0);
        }

        if (BigEndian)
        {
            SourcePlatform = PlatformTarget.ARM;
        }
    }

    /// <summary>
    /// Returns 0 when the header declares no status, so readers can call this after every value
    /// either way.
    /// </summary>
    public int ReadStatus()
    {
        if (HasStatus)
        {
            return ReadEncodedStatus();
        }

        return 0;
    }

    public override string ToString()
    {
        string s = ChannelBitConverter.ToString(ChannelId) + SourceProduct;
        s += $" v:{Version}";
        s += $" be:{BigEndian}";
        s += $" time:{TimeSeries}";
        s += $" t:{Type}";
        s += $" st:{HasStatus}";
        return s;
    }
}
