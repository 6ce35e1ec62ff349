// ReSharper disable InconsistentNaming

using System;
using System.Buffers;
using System.Collections.Generic;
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
