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
