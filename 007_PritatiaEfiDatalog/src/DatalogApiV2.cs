using System;
using System.Runtime.InteropServices;

namespace Pritatia.Efi.Datalog;

public enum MarkerTypes : ushort
{
    Invalid = 0,
    Event = 1,
    CalibrationChange = 2,
    Time = 3
}

/// <summary>
/// Special record ids all have the 0x8000 bit set.
/// </summary>
public enum RecordIds : ushort
{
    Invalid = 0,
    Notes = 0x8000,          // associate RTC with a note
    Rtc = 0x8001,
    UserRtc = 0x8002,        // associate RTC with a user note
    RecordStats = 0x8003,    // record the enhanced stats for the record grid
    Annotation = 0x8004,     // block contains annotation markers
    Blob = 0x8005,           // block contains a blob of data
    MonitorPacket = 0x8006,  // block contains a hardware debug data packet
    LegacyLogHeader = 0x8007,// block contains a byte array of the legacy
    IcfHash = 0x8008,        // block contains the 32 byte ICF hash
    Calibration = 0x8009,    // This is deprecated.  Always has calibration fixup markers for changes in calibration
                             // that affect (re-calibrate) data that has been seen by the datalog
    PritatiaObject = 0x800A,   // IO - support pritatia streamed objects in datalog.Instead of serializing all these
                             // objects into their own format, we just serialize the entire object into a msgpack
                             // style stream meesage.
    Marker = 0x800B,         // Time Series Marker
    Locale = 0x800C,         // Marks the start of a new country code
    LogSource = 0x800D,      // Describes the source of the data in he log (EFIDA, Socket, Other...)
    RunInfo = 0x800E,        // Grid Run Descriptor
}

/// <summary>
/// Bit flags, so values can be combined.
/// </summary>
[Flags]
public enum RecordFlags
{
    None = 0,
    VariableLength = 1,
    Unique = 2,
    Notes = 4,
    BigEndian = 8,
    SourceAsUUID = 16
}

[Flags]
public enum ChannelFlags : uint
{
    None = 0,
    PritatiaChannelOverride = 1
}

[Flags]
public enum DatalogOpenFlags : uint
{
    None = 0,
    Encoding = 1,
    Decoding = 2,
    Annotating = 4
}

/// <summary>
/// Field order and packing are the native layout. Reordering or resizing a field breaks interop
/// with the native side.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.None)]
public struct ReadDescriptor
{
    // ReadDescriptor is a packed structure.  Take care when modifying.  In many cases, this
    // is best as we want the entire thing to fit on single cache line 

    public ushort record_id;          // [IN] record being read
    public ushort next_record_id;     // [OUT] the record to read next given this read
    public uint buffer_length;        // [IN] length of the bound buffer
    public ushort flags;              // [IN|OUT] write protect or something
    /// <summary>
    /// Padding that keeps the fields after it aligned. It must stay even though it is unused.
    /// </summary>
    public byte reserved;             // [_] oops, missed one
    public byte percent_read;         // [OUT] % of file that has been read
    public ulong ms_rtc;              // [OUT] the millisecond rtc that was read (or the rtc of the record).  we'll
                                      // have the first set be the user world RTC and the second one be the system wide RTC
    public IntPtr target_buffer;      // [IN] buffer to read into
}

public enum RecordEncoding
{
    ParseError = -1,
    None = 0,
    RleV2 = 1,
    Compressed = 2
}

public interface IApiV2
{
    // technically not readable for IApiV2, but
    // it is for most anything with a v2 suffix
    Version Version { get; }
    int LastErrorCode { get; }
}

// this is metadata for the channels in the record, not the channel instances themselves
public interface IChannelApiV2
{
    uint Id { get; }
    uint GetDataType(ref uint bytes_required,
        ref uint flags);
    IntPtr GetNotesList(IntPtr ch);
    float Min { set; }
    float Max { set; }
    int AddChannelString(StringIds stringId, string str);
}

public interface IDatalogApiV2
{
    void Close();

    void Read(ref ReadDescriptor rd);

    int RecordCount();

    IRecordApiV2 GetRecord(ushort id);

    Version Version { get; }

    ulong Date { get; }

    ulong Size { get; }

    int Update(RecordIds record_id, byte[] buffer, uint buff_len);

    int Write(RecordIds record_id, byte[] buffer, uint buff_len);

    int WriteStamped(ushort ms_offset, RecordIds record_id, byte[] buffer, uint buff_len);

    IRecordApiV2 AddRecordType(RecordIds record_id, ushort record_length, RecordFlags flags);

    int AddNote(ushort record_id, StringIds str_id, string note);

    void Flush();

    int Annotate(ushort record_id, ushort channel_id, ulong rtc, byte[] buffer, ushort buff_len);
}

// pretty sure this represents the meta data of the record itself
public interface IRecordApiV2
{
    uint Length { get; }

    uint GetSource(ref uint product,
        ref ulong serial,
        ref uint version);

    Version GetSourceVersion(ref ushort httversion);

    int AddRecordSource(uint product,
        ulong serial,
        uint version);

    int AddRecordSourceVersion(ushort major,
        ushort minor,
        ushort build,
        ushort revision,
        ushort httversion);

    IChannelApiV2 AddChannel(uint channel_id,
        uint channel_data_size,
        Pritatia.Efi.Sdk.CoreTypes channel_data_type,
        uint flags);

    IChannelApiV2[] Channel { get; }

    RecordEncoding Encoding { get; set; }
}

/// <summary>
/// Native linked list node. next points to the following node.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct StringList
{
    public uint string_id;
    public uint length;
    public IntPtr buffer;
    public IntPtr next;
}

public interface IScalar
{
    string Min { get; }
    string Max { get; }
    string Units { get; }
    string Format { get; }
    int Smoothing { get; }
}

public interface IDataLogChannelSource
{
    ushort InstanceId { get; }
    Sdk.Products Product { get; }
    FirmwareVersion FirmwareVersion { get; }
    ulong Serial { get; }
    ushort HttVersion { get; }

    bool ChannelDescriptionsPresent { get; }
}

/// <summary>
/// Defines the data logging run info
/// </summary>
[Flags]
public enum RunInfoFlags : short
{
    None              = 0x0000,
    LaneAsNumeric     = 0x0001,
    DriverAsNumeric   = 0x0002,
    LaneAsTrack       = 0x0004,
}

/// <summary>
/// A record type of an open log, over the native API.
/// </summary>
internal class RecordApiV2 : IRecordApiV2
{
    private readonly IntPtr _rec;

    internal RecordApiV2(IntPtr rec)
    {
        _rec = rec;
    }

    public uint Length => PritatiaDatalogAPIWrapper.GetRecordLength(_rec);

    public uint GetSource(ref uint product, ref ulong serial, ref uint version)
    {
        ushort httversion = 0;
        return PritatiaDatalogAPIWrapper.GetSource(_rec, ref product, ref serial, ref version, ref httversion);
    }

    public Version GetSourceVersion(ref ushort httversion)
    {
        uint product = 0, version = 0;
        ulong serial = 0;
        PritatiaDatalogAPIWrapper.GetSource(_rec, ref product, ref serial, ref version, ref httversion);
        return new FirmwareVersion(version).ToSystemVersion();
    }

    public int AddRecordSource(uint product, ulong serial, uint version)
    => PritatiaDatalogAPIWrapper.AddRecordSource(_rec, product, serial, version, 0);

    /// <summary>
    /// Sets the version of the record's source, keeping its product and serial.
    /// </summary>
    public int AddRecordSourceVersion(ushort major, ushort minor, ushort build, ushort revision, ushort httversion)
    {
        uint product = 0, version = 0;
        ulong serial = 0;
        GetSource(ref product, ref serial, ref version);
        uint packed = new FirmwareVersion(major, minor, build, (ReleaseType)revision);
        return PritatiaDatalogAPIWrapper.AddRecordSource(_rec, product, serial, packed, httversion);
    }

    public IChannelApiV2 AddChannel(uint channel_id, uint channel_data_size, Sdk.CoreTypes channel_data_type, uint flags)
    {
        var ch = PritatiaDatalogAPIWrapper.AddChannel(_rec, channel_id, channel_data_size, channel_data_type, flags);
        return ch == IntPtr.Zero ? null : new ChannelApiV2(ch);
    }

    public IChannelApiV2[] Channel
    {
        get
        {
            var channels = new IChannelApiV2[PritatiaDatalogAPIWrapper.GetChannelCount(_rec)];
            for (uint i = 0; i < channels.Length; i++)
            {
                channels[i] = new ChannelApiV2(PritatiaDatalogAPIWrapper.GetChannel(_rec, i));
            }
            return channels;
        }
    }

    public RecordEncoding Encoding
    {
        get
        {
            uint encoding = 0, flags = 0;
            PritatiaDatalogAPIWrapper.GetRecordDisposition(_rec, ref encoding, ref flags);
            return (RecordEncoding)encoding;
        }
        set => PritatiaDatalogAPIWrapper.AddRecordEncoding(_rec, value);
    }
}

/// <summary>
/// A channel of a record type, over the native API. Min and Max are sent together.
/// </summary>
internal class ChannelApiV2 : IChannelApiV2
{
    private readonly IntPtr _ch;
    private float _min, _max;

    internal ChannelApiV2(IntPtr ch)
    {
        _ch = ch;
        PritatiaDatalogAPIWrapper.GetRange(_ch, ref _min, ref _max);
    }

    public uint Id => PritatiaDatalogAPIWrapper.GetChannelId(_ch);

    public uint GetDataType(ref uint bytes_required, ref uint flags)
    => PritatiaDatalogAPIWrapper.GetDataType(_ch, ref bytes_required, ref flags);

    public IntPtr GetNotesList(IntPtr ch) => PritatiaDatalogAPIWrapper.GetNotesList(ch);

    public float Min
    {
        set
        {
            _min = value;
            PritatiaDatalogAPIWrapper.AddRange(_ch, _min, _max);
        }
    }

    public float Max
    {
        set
        {
            _max = value;
            PritatiaDatalogAPIWrapper.AddRange(_ch, _min, _max);
        }
    }

    public int AddChannelString(StringIds stringId, string str)
    => PritatiaDatalogAPIWrapper.AddChannelString(_ch, (uint)stringId, str);
}
