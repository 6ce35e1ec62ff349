using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pritatia.Efi.Datalog.Charts.Channels.IO;
using Pritatia.Efi.Datalog.IO;

namespace Pritatia.Efi.Datalog.Charts.Loading;

/// <summary>
/// Splits the records of one record type into channel values: each record's bytes go, channel by
/// channel, to the consumer found for that channel, and its timestamp goes once to each distinct
/// time source, so a source's samples stay index-aligned with its timestamps.
/// </summary>
public class DatalogRecordSplitter
{
    private readonly DatalogChannelSourceIdentifier _sourceId;
    private readonly IChannelProducerConsumer _consumerFactory;
    private readonly CancellationToken _cancel;
    private readonly TaskCompletionSource _finished = new TaskCompletionSource();
    private IRawChannelConsumer[] _consumers;
    private IChannelTimeSourceConsumer[] _timeSources;

    public MetaRecord MetaRecord { get; }

    /// <summary>
    /// Set once the last record has been put; completes the task Start returned.
    /// </summary>
    public bool Finished
    {
        set
        {
            if (value)
            {
                _finished.TrySetResult();
            }
        }
    }

    /// <summary>
    /// The record types that carry channels.
    /// </summary>
    public static List<MetaRecord> GetSplittables(DatalogReader reader)
    => reader.MetaRecords.Values.Where(m => m.Channels.Length != 0).ToList();

    public DatalogRecordSplitter(MetaRecord metaRecord, DatalogChannelSourceIdentifier sourceId, IChannelProducerConsumer consumerFactory, CancellationToken cancel)
    {
        MetaRecord = metaRecord;
        _sourceId = sourceId;
        _consumerFactory = consumerFactory;
        _cancel = cancel;
    }

    /// <summary>
    /// Finds a consumer per channel; the returned task ends when Finished is set.
    /// </summary>
    public Task Start()
    {
        var platform = MetaRecord.Flags.HasFlag(RecordFlags.BigEndian) ? PlatformTarget.Native : PlatformTarget.Host;
        _consumers = MetaRecord.Channels
            .Select(ch => _consumerFactory.FindConsumer(ch.Id, _sourceId, new ProiverInformation { Channel = ch.Id, CoreType = ch.Type, PlatformSource = platform }))
            .ToArray();
        _timeSources = _consumers.Select(c => c.TimeSource).Where(t => t != null).Distinct().ToArray();
        return _finished.Task;
    }

    public void Put(Record rec)
    {
        if (_cancel.IsCancellationRequested)
        {
            return;
        }
        foreach (var time in _timeSources)
        {
            time.Write(rec.TimeStamp);
        }
        int offset = 0;
        for (int i = 0; i < _consumers.Length; i++)
        {
            int length = MetaRecord.Channels[i].ByteLength;
            _consumers[i].Write(rec.Buffer, offset, length);
            offset += length;
        }
    }
}
