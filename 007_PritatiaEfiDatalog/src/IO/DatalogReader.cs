// ReSharper disable InconsistentNaming

using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Pritatia.Efi.IO;

namespace Pritatia.Efi.Datalog.IO;

/// <summary>
/// Event fired for Events
/// </summary>
public delegate void EventMarker(
    long time,
    ushort data,
    IDataLogChannelSource channelSource);

/// <summary>
/// Event fired for a Calibration Change
/// </summary>
public delegate void CalibrationChangeMarker(
    long time,
    uint parameterId,
    byte[] data,
    IDataLogChannelSource channelSource);

public delegate void ChannelStatus(long time, ChannelInfo channelInfo, Object eventData);

/// <summary>
/// Event fired when a scalar channel encounters a value we're not handling
/// </summary>
/// <param name="time"></param>
/// <param name="value"></param>
/// <param name="channelInfo"></param>
public delegate void ChannelUnhandled(long time, byte[] value, ChannelInfo channelInfo);

/// <summary>
/// Defines we hit an integer item to store in a channel
/// </summary>
/// <param name="time"></param>
/// <param name="value"></param>
/// <param name="channelInfo"></param>
public delegate void ChannelLong(long time, long value, ChannelInfo channelInfo);

/// <summary>
/// Defines we hit a double item to store in a channel
/// </summary>
/// <param name="time"></param>
/// <param name="value"></param>
/// <param name="channelInfo"></param>
public delegate void ChannelDouble(long time, double value, ChannelInfo channelInfo);

/// <summary>
/// Defines we hit a single item to store in a channel
/// </summary>
/// <param name="time"></param>
/// <param name="value"></param>
/// <param name="channelInfo"></param>
public delegate void ChannelSingle(long time, float value, ChannelInfo channelInfo);

/// <summary>
/// Defines we are dealing with timing in the stream (new RTC / sync packet)
/// </summary>
/// <param name="time"></param>
/// <param name="channelSource"></param>
public delegate void ChannelTime
    (long time,
        IDataLogChannelSource channelSource);

/// <summary>
/// ReadNext returns null at end of file, which SplitAll uses to stop reading.
/// </summary>
public interface IDatalogReader
{
    Dictionary<RecordIds, MetaRecord> MetaRecords { get; }

    /// <summary>
    /// Read the log file and nexts the next matching record.  
    /// </summary>
    /// <param name="recordId">the record to read next.  If it is not found, we can return the next available one.
    /// You can leave the parameter out to get the next record.</param>
    /// <returns>The next record available based on your reqeust</returns>
    Record ReadNext(RecordIds recordId = RecordIds.Invalid);
}

/// <summary>
/// Reads a log through the native datalog API: its record types when opened, then its records in
/// time order. Notes, strings and run info are taken from their records as they are read.
/// </summary>
public class DatalogReader : IDatalogReader, IDisposable
{
    private nint _log;
    private nint _buffer;
    private uint _bufferLength;
    private bool _dataRead;
    private readonly ILoadingStatus _status;
    private readonly IRecordTranslator _translator;

    public Dictionary<RecordIds, MetaRecord> MetaRecords { get; } = new Dictionary<RecordIds, MetaRecord>();
    public Dictionary<StringIds, string> Strings { get; } = new Dictionary<StringIds, string>();
    /// <summary>
    /// Null until the notes record has been read.
    /// </summary>
    public string Notes { get; private set; }
    public Records.RunInfo RunInfo { get; private set; }
    public LogSourceIdentifier Source { get; private set; }
    public long OriginMs { get; }
    public uint ZeroTimeOffsetMs { get; }
    public bool TruncationDetected { get; }
    public ulong StartMs { get; }
    public ulong EndMs { get; }
    /// <summary>
    /// Timestamps of the first and last channel records read so far.
    /// </summary>
    public long FirstTimestamp { get; private set; }
    public long LastTimetamp { get; private set; }

    public DatalogReader(string path, ILoadingStatus status) : this(path, status, null)
    {
    }

    internal DatalogReader(string path, ILoadingStatus status, IRecordTranslator translator)
    {
        _status = status;
        _translator = translator;
        _log = PritatiaDatalogAPIWrapper.Open(path, DatalogOpenFlags.Decoding);
        if (_log == 0)
        {
            throw new DatalogException((Sdk.Errors)PritatiaDatalogAPIWrapper.LastError(), $"Can't open log:{path}");
        }
        _bufferLength = Datalog.MinReadBuffer;
        _buffer = Marshal.AllocHGlobal((int)_bufferLength);

        uint count = 0;
        PritatiaDatalogAPIWrapper.RecordCount(_log, ref count);
        nint ids = Marshal.AllocHGlobal((int)count * sizeof(ushort) + sizeof(ushort));
        try
        {
            PritatiaDatalogAPIWrapper.RecordIds(_log, ids, ref count);
            for (int i = 0; i < count; i++)
            {
                ReadMeta((RecordIds)(ushort)Marshal.ReadInt16(ids, i * sizeof(ushort)));
            }
        }
        finally
        {
            Marshal.FreeHGlobal(ids);
        }

        ZeroTimeOffsetMs = PritatiaDatalogAPIWrapper.GetZeroTimeOffset(_log);
        OriginMs = (long)PritatiaDatalogAPIWrapper.GetDate(_log);
        ulong start = 0, end = 0;
        TruncationDetected = PritatiaDatalogAPIWrapper.GetDuration(_log, ref start, ref end) != 0;
        StartMs = start;
        EndMs = end;
    }

    private void ReadMeta(RecordIds id)
    {
        nint rec = PritatiaDatalogAPIWrapper.GetRecord(_log, (ushort)id);
        uint encoding = 0, flags = 0;
        PritatiaDatalogAPIWrapper.GetRecordDisposition(rec, ref encoding, ref flags);
        var meta = new MetaRecord(rec, id, (ushort)PritatiaDatalogAPIWrapper.GetRecordLength(rec), (RecordFlags)flags);
        meta._encoding = (RecordEncoding)encoding;

        uint product = 0, version = 0;
        ulong serial = 0;
        ushort htt = 0;
        PritatiaDatalogAPIWrapper.GetSource(rec, ref product, ref serial, ref version, ref htt);
        meta.Product = (Sdk.Products)product;
        meta.Serial = serial;
        meta.FirmwareVersion = new FirmwareVersion(version);
        meta.HttVersion = htt;

        var channels = new ChannelInfo[PritatiaDatalogAPIWrapper.GetChannelCount(rec)];
        for (uint i = 0; i < channels.Length; i++)
        {
            nint ch = PritatiaDatalogAPIWrapper.GetChannel(rec, i);
            uint size = 0, chFlags = 0;
            float min = 0, max = 0;
            var type = (Sdk.CoreTypes)PritatiaDatalogAPIWrapper.GetDataType(ch, ref size, ref chFlags);
            PritatiaDatalogAPIWrapper.GetRange(ch, ref min, ref max);
            var info = new ChannelInfo(PritatiaDatalogAPIWrapper.GetChannelId(ch), meta, type, (ChannelFlags)chFlags, (int)size)
            {
                Min = min,
                Max = max
            };
            for (nint s = PritatiaDatalogAPIWrapper.GetNotesList(ch); s != 0;)
            {
                var entry = Marshal.PtrToStructure<StringList>(s);
                info.AddString((StringIds)entry.string_id, Marshal.PtrToStringUTF8(entry.buffer, (int)entry.length));
                s = entry.next;
            }
            channels[i] = info;
        }
        meta.Channels = channels;
        meta._channelOriginallyProvided = channels.Length != 0;
        MetaRecords[id] = meta;

        if (id == RecordIds.LogSource)
        {
            if (meta.Flags.HasFlag(RecordFlags.SourceAsUUID))
            {
                nint uuid = Marshal.AllocHGlobal(PritatiaUUID.Size);
                var bytes = new byte[PritatiaUUID.Size];
                PritatiaDatalogAPIWrapper.GetSource(rec, uuid, (uint)bytes.Length);
                Marshal.Copy(uuid, bytes, 0, bytes.Length);
                Marshal.FreeHGlobal(uuid);
                Source = new LogSourceIdentifier(bytes);
            }
            else
            {
                Source = new LogSourceIdentifier(meta.Product, meta.Serial);
            }
        }
    }

    public Record ReadNext(RecordIds recordId = RecordIds.Invalid)
    {
        var rd = new ReadDescriptor
        {
            record_id = (ushort)recordId,
            buffer_length = _bufferLength,
            target_buffer = _buffer
        };
        uint err;
        while ((err = PritatiaDatalogAPIWrapper.Read(_log, ref rd)) == (uint)Sdk.Errors.HdlInsufficientBuffer)
        {
            _bufferLength = rd.buffer_length;
            _buffer = Marshal.ReAllocHGlobal(_buffer, (nint)_bufferLength);
            rd.target_buffer = _buffer;
        }
        if (err != 0)
        {
            return null;
        }

        var buffer = new byte[rd.buffer_length];
        Marshal.Copy(_buffer, buffer, 0, buffer.Length);
        var meta = MetaRecords[(RecordIds)rd.record_id];
        var rec = new Record(meta, rd.ms_rtc, buffer);

        if (meta.Id == RecordIds.Notes)
        {
            var strings = new StringStreamReader(new MemoryStream(buffer));
            strings.NextString += (id, str) => Strings[id] = str;
            while (strings.ReadNext())
            {
            }
            Notes = Strings.TryGetValue(StringIds.Notes, out var notes) ? notes : string.Empty;
        }
        else if (meta.Id == RecordIds.RunInfo)
        {
            RunInfo = new Records.RunInfo(buffer);
        }
        else if (meta.Channels.Length != 0)
        {
            if (!_dataRead)
            {
                FirstTimestamp = rec.TimeStamp;
                _dataRead = true;
            }
            LastTimetamp = rec.TimeStamp;
        }

        _translator?.Translate(rec);
        if (_status != null)
        {
            _status.PercentLoaded = rd.percent_read;
        }
        return rec;
    }

    public void Dispose()
    {
        if (_log != 0)
        {
            PritatiaDatalogAPIWrapper.Close(_log);
            _log = 0;
        }
        if (_buffer != 0)
        {
            Marshal.FreeHGlobal(_buffer);
            _buffer = 0;
        }
    }
}
