/*
 * Creates one serializing pipeline per real channel and one timestamp consumer per source, all
 * writing to streams from the stream provider. FindConsumer picks the pipeline type from the
 * provider's core type, starts it and pairs it with its source's time source. Complete stops every
 * pipeline, waits on their Completed handles, then disposes the time sources. Cancel stops
 * pipelines from draining queued samples. _internalLock guards pipeline additions and time source
 * lookups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Datalog.Charts.Channels.IO;

public class ProducerConsumerService : IChannelProducerConsumer
{
    private ITargetStreamProvider _streamProvider;
    
    // this is managed as scratch space during the lifetime of this object
    // it is disposed of before we close it out
    private Dictionary<DatalogChannelSourceIdentifier, IChannelTimeSourceConsumer> _timeSeriesCollection = new(); 
    
    /// <summary>
    /// A shared no-op consumer, returned for padding channels and for channels whose setup fails.
    /// </summary>
    private NullConsumer _nullConsumer;
    private CancellationTokenSource _cancellationTokenSource;
    private List<ChannelPipeline> _pipelines;
    private object _internalLock = null!;

    public ProducerConsumerService(ITargetStreamProvider streamProvider)
    {
        _streamProvider = streamProvider;
        _internalLock = new object();
        _pipelines = new List<ChannelPipeline>();
        _cancellationTokenSource = new CancellationTokenSource();
        _nullConsumer = new NullConsumer();
    }

    /// <summary>
    /// Stops every pipeline before checking any, then collects only the handles that are not yet
    /// set.
    /// </summary>
    public Task Complete()
    {
        if (_pipelines.Count == 0)
        {
            return Task.CompletedTask;
        }

        List<EventWaitHandle> waitHandles = new List<EventWaitHandle>();
        for (int i = 0; i < _pipelines.Count; i++)
        {
            _pipelines[i].Stop();
            Thread.Yield();
        }

        for (int i = 0; i < _pipelines.Count; i++)
        {
            if (!_pipelines[i].Completed.WaitOne(0))
            {
                waitHandles.Add(_pipelines[i].Completed);
            }
        }

        if (waitHandles.Count == 0)
        {
            CleanupTimeSeries();
            // all pipelines complete
            return Task.CompletedTask;
        }

        return Task.Factory.StartNew(() =>
        {
            // oh, on ARM...  no more than 32 WaitHandles allowed in a WaitAll
            const int MAX_WAITS = 32;
            // Handles are waited on in groups of at most 32, each for up to 2000 ms. For example,
            // 70 pending handles give groups of 32 and 32, then 6 in the remainder step. The time
            // sources are disposed after the last group whether or not every handle was set.
            List<EventWaitHandle> tempHandles = new List<EventWaitHandle>(MAX_WAITS);
            for (int i = 0; i < waitHandles.Count; i++)
            {
                tempHandles.Add(waitHandles[i]);
                if (tempHandles.Count >= MAX_WAITS)
                {
                    WaitHandle[] tempWhArray = tempHandles.ToArray();
                    WaitHandle.WaitAll(tempWhArray, 2000);
                    tempHandles.Clear();
                }
            }

            if (tempHandles.Count > 0)
            {
                WaitHandle.WaitAll(tempHandles.ToArray(), 2000);
                tempHandles.Clear();
            }

            CleanupTimeSeries();
        });
    }

    /// <summary>
    /// Dispose failures are ignored so one failing stream does not stop the others. The dictionary
    /// is then nulled, which makes later calls do nothing.
    /// </summary>
    private void CleanupTimeSeries()
    {
        if (_timeSeriesCollection != null)
        {
            foreach (var item in _timeSeriesCollection.Values)
            {
                try
                {
                    item.Dispose();
                }
                catch
                {
                    
                }
            }    
            _timeSeriesCollection.Clear();
            _timeSeriesCollection = null;
        }
    }

    /// <summary>
    /// Any exception while opening the stream or building the pipeline is swallowed and the null
    /// consumer is returned, so that channel's samples are discarded.
    /// </summary>
    public IRawChannelConsumer FindConsumer(uint ch, DatalogChannelSourceIdentifier chSrcId,
        IRawChannelProvider provider)
    {
        if (ChannelBitConverter.IsPadding(ch))
        {
            return _nullConsumer;
        }

        IRawChannelConsumer ret = _nullConsumer;
        try
        {
            IChannelTimeSourceConsumer tsc = GetTimeSource(chSrcId);
            
            Stream outStream = _streamProvider.GetStreamFor(ch, chSrcId);
            ChannelPipeline cp;
            // Float64 channels keep double precision; every other core type goes to the
            // float-based scalar pipeline.
            if (provider.CoreType == CoreTypes.Float64)
            {
                cp = new DoublePipeline(ch, chSrcId, outStream, provider, _cancellationTokenSource.Token);
            }
            else
            {
                cp = new ScalarPipeline(ch, chSrcId, outStream, provider, _cancellationTokenSource.Token);
            }

            lock (_internalLock)
            {
                _pipelines.Add(cp);
            }

            cp.Start();
            ret = cp;
            ret.TimeSource = tsc;
        }
        catch (Exception)
        {
        }
        
        return ret;
    }

    /// <summary>
    /// There is one time source per source identifier, created on first request and shared by all
    /// its channels. The lock makes concurrent first requests get the same instance.
    /// </summary>
    private IChannelTimeSourceConsumer GetTimeSource(DatalogChannelSourceIdentifier chSrcId)
    {
        IChannelTimeSourceConsumer ret = null;
        lock(_internalLock)
        {
            if (_timeSeriesCollection.ContainsKey(chSrcId))
            {
                ret = _timeSeriesCollection[chSrcId];
            }
            else
            {
                ret = new TimeSourceConsumer(chSrcId,_streamProvider.GetStreamFor(chSrcId));
                _timeSeriesCollection.Add(chSrcId,ret);
            }   
        }
        return ret; 
    }

    /// <summary>
    /// Cancelling the shared token makes pipelines skip the queued samples left after Stop.
    /// </summary>
    public void Cancel()
    {
        _cancellationTokenSource.Cancel();
    }
}
