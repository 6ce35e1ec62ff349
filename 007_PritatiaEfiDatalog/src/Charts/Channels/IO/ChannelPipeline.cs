/*
 * Buffers raw channel samples from producers and serializes them in order. Write copies each
 * sample into a concurrent queue. Run loops while Running is set, dequeues samples one at a time
 * and passes each to the subclass's TransformAndWrite, which writes to TargetOutputStream. After
 * Stop, Run drains what remains, then closes the stream and sets Completed, which callers wait on
 * to know the output is finished.
 */
#nullable enable
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace Pritatia.Efi.Datalog.Charts.Channels.IO;

public abstract class ChannelPipeline : PritatiaThread, IRawChannelConsumer
{
    /// <summary>
    /// the stream that will contain converted data
    /// </summary>
    protected Stream TargetOutputStream { get; private set; } = null!;
    private ConcurrentQueue<byte[]> _rawDataQ;
    
    
    protected abstract void TransformAndWrite(byte[] rawData);
    
    public IRawChannelProvider Provider { get; }
    
    public ChannelPipeline(Stream outputStream, 
        IRawChannelProvider provider,
        CancellationToken cancellationToken) : base(cancellationToken)
    {
        TargetOutputStream = outputStream;
        _rawDataQ = new ConcurrentQueue<byte[]>();
        Completed = new ManualResetEvent(false);
        Provider = provider;
    }
    
    /// <summary>
    /// The copy lets the caller reuse or overwrite its buffer as soon as Write returns, and lets
    /// subclasses modify the queued array in place.
    /// </summary>
    public void Write(byte[] buffer, int offset, int length)
    {
        byte[] item = new byte[length];
        Array.Copy(buffer, offset, item, 0, length);
        _rawDataQ.Enqueue(item);
    }

    public EventWaitHandle Completed { get; }
    public IChannelTimeSourceConsumer? TimeSource { get; set; }

    /// <summary>
    /// write loop to take from the target queue and serialize
    /// </summary>
    protected override void Run()
    {
        byte[] buffer;
        try
        {
            while (Running)
            {
                if (_rawDataQ.TryDequeue(out buffer))
                {
                    TransformAndWrite(buffer);
                }
                else
                {
                    // With an empty queue the loop waits before polling again instead of spinning.
                    Pause(1);
                }
            }
            // After Stop, whatever is still queued is drained unless cancellation was requested.
            // The stream is closed before Completed is set.
            while (_rawDataQ.TryDequeue(out buffer) && !CancelToken.IsCancellationRequested)
            {
                TransformAndWrite(buffer);

            }
        }
        finally
        {
            // This is in finally so that a throwing TransformAndWrite still closes the stream and
            // releases anything waiting on Completed.
            TargetOutputStream.Close();
            Completed.Set();
        }
    }


#region IDisposable

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        TargetOutputStream?.Dispose();
        TargetOutputStream = null!;
    }

#endregion
}
