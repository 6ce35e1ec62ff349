/*
 * Reads every record from the log and routes each valid one to the splitter for its record type,
 * then waits for the splitters and the consumer factory to finish. Subclasses must fill
 * _recordSplitters, _splitterTasks, _reader and _consumerFactory before calling SplitAll.
 * Translation failures either throw or log a capped number of warnings per channel. Records whose
 * buffer length disagrees with their type's declared length are skipped, with a capped number of
 * warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pritatia.Efi.Datalog.Charts.Channels.IO;
using Pritatia.Efi.Datalog.IO;

namespace Pritatia.Efi.Datalog.Charts.Loading;

public abstract class RecordToChannelConverter : IDisposable
{
    public bool IgnoreTranslationErrors { get; set; }
    private Dictionary<uint, int>
        _chWarnCounts; // track the number of warnings for each channel's failed translations

    private const int MaxChannelTranslateWarnings = 5; // no more than X translate failures per channel
    private const int MaxInvalidRecordWarnings = 5; // no more than X invalid record warnings
    private int _internalRecordWarningCount;

    protected List<DatalogRecordSplitter> _recordSplitters;
    protected List<Task> _splitterTasks;
    protected DatalogReader _reader;
    protected IChannelProducerConsumer _consumerFactory;

    protected RecordToChannelConverter(bool ignoreErrors)
    {
        IgnoreTranslationErrors = ignoreErrors;
        _chWarnCounts = new Dictionary<uint, int>(5); // reserve a some space to grow
    }

    /// <summary>
    /// Splitters are started before reading so they consume records while the loop is still
    /// producing them. Records with no matching splitter are dropped.
    /// </summary>
    protected Task SplitAll()
    {
        int rcnt = 0; // records that matched a known recordsplitter
        foreach (DatalogRecordSplitter t in _recordSplitters)
        {
            _splitterTasks.Add(t.Start());
        }

        while (true)
        {
            Record rec = _reader.ReadNext();
            if (rec == null)
            {
                break; // EOF
            }

            if (!IsValidRecord(rec))
            {
                continue;
            }

            DatalogRecordSplitter splitter = _recordSplitters.FirstOrDefault(m => rec.Meta == m.MetaRecord);
            if (splitter != null)
            {
                splitter.Put(rec);
                rcnt++;
                continue; // splitter has sent the data along to the consumer
            }

            if (rec.Meta.Id is RecordIds.Rtc or RecordIds.UserRtc)
            {
                continue; // Not used legacy file support
            }
        }

        // Finished is set only after the reader has returned null, once no more Put calls will
        // follow.
        foreach (DatalogRecordSplitter splitter in _recordSplitters)
        {
            if (splitter != null)
            {
                splitter.Finished = true;
            }
        }

        // The returned task ends when every splitter task and the consumer factory's Complete task
        // have ended.
        _splitterTasks.Add(_consumerFactory.Complete());
        return Task.WhenAll(_splitterTasks);
    }

    /// <summary>
    /// With errors ignored, each channel id logs at most five warnings and later failures are
    /// silent; for example, the sixth failure on a channel logs nothing. Otherwise the failure
    /// throws.
    /// </summary>
    protected void TranslationError(byte[] channelBuffer, ChannelInfo channelInfo)
    {
        var msg = $"Ch Trnslte:{channelInfo}:{PritatiaBitConverter.ToCTS(channelBuffer, channelInfo.Type)}";
        if (IgnoreTranslationErrors)
        {
            if (!_chWarnCounts.ContainsKey(channelInfo.Id))
            {
                _chWarnCounts.Add(channelInfo.Id, 0);
            }

            if (_chWarnCounts[channelInfo.Id] < MaxChannelTranslateWarnings)
            {
                Datalog.Logger.Warning(msg);
                _chWarnCounts[channelInfo.Id]++;
            }
        }
        else
        {
            throw new FailedRecordTranslation(msg);
        }
    }

    /// <summary>
    /// Records without channels always pass; others must have a buffer exactly as long as their
    /// type declares. The counter keeps growing past five, so only the first five mismatches are
    /// logged.
    /// </summary>
    protected bool IsValidRecord(Record rec)
    {
        if (rec.Meta.Channels.Length != 0)
        {
            if (rec.Buffer.Length != rec.Meta.Length)
            {
                if (_internalRecordWarningCount < MaxInvalidRecordWarnings)
                {
                    Datalog.Logger.Warning($"HtlRec {rec.Meta.Id} {rec.Buffer.Length} != {rec.Meta.Length}");
                }

                _internalRecordWarningCount++;
                return false;
            }
        }

        return true;
    }

    public void Dispose()
    {
        _reader = null;
        _chWarnCounts?.Clear();
        _recordSplitters?.Clear();
        _splitterTasks?.Clear();
    }
}
