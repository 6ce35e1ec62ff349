using System.IO;
using Pritatia.Efi.IO;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Datalog.Charts.Channels.IO;

/// <summary>
/// Bit positions inside the header flag byte. Position 7 is 0x80, 4 is 0x10 and 3 is 0x08.
/// </summary>
internal class ChannelStreamFormat
{
    internal const byte Version = 0;
    internal const int EndianessBitPosition = 3;
    internal const int StatusPresentBitPosition = 4;
    internal const int PreferencePresentBitPosition = 5;
    internal const int StringTablePresentBitPosition = 6;
    internal const int StreamTypeBitPosition = 7;
    internal const byte EndOfStreamByte = 254;
}

/// <summary>
/// The first constructor writes a timestamp stream header: the TimeStamp channel id, the
/// time-series flag 0x80, and UInt64 values. The second writes a channel header with only the
/// status bit set, when requested.
/// </summary>
public class ChannelStreamWriter : CoreTypeWriter
{
    public ChannelStreamWriter(PritatiaUUID productId, DatalogChannelSourceIdentifier csid, Stream output) : base(
        output)
    {
        Write(Sdk.Channels.TimeStamp);
        Write(productId);
        byte vb = 0;
        // ways to extend this include the preference bit and string support
        vb |= (byte)(1 << ChannelStreamFormat.StreamTypeBitPosition);
        output.WriteByte(vb);
        Write(CoreTypes.UInt64);
        Write(csid.RecordId);
        // Only major and minor are kept. The third part is always 0.
        Write(new FirmwareVersion(csid.Major,csid.Minor,0));
    }

    public ChannelStreamWriter(PritatiaUUID productId, DatalogChannelSourceIdentifier csid,uint channel, Stream output, 
        CoreTypes type, bool status = false) : 
        base(output)
    {
        Write(channel);
        Write(productId);
        byte vb = 0;
        // ways to extend this include the preference bit and string support
        vb |= (byte)(status ? 1 << ChannelStreamFormat.StatusPresentBitPosition : 0);
        output.WriteByte(vb);
        Write(type);
        Write(csid.RecordId);
        Write(new FirmwareVersion(csid.Major,csid.Minor,0));
    }

    // Format:
        // uint32_t channel  
        // PritatiaUUID sourceProduct
        // byte (value) -- if value & 0x80 - time series data
            // | (value == 0) - channel data
            // if (value & 0x20) - preference stream
            // if (value & 0x10) - status | in which case, we expect to see the encoded status int after each value
            // if (value &  0x08) - endianness
            // ... all of the rest are reserved
        // CoreType
    public void WriteStatus(int status)
    {
        // Status uses 7-bit encoding, so small values take one byte. For example, 5 is written as
        // the single byte 0x05.
        Write7BitEncodedInt(status);
    }
}
