/*
 * Queues whole CAN frames, each a driver frame record with its data bytes, for a consumer that
 * takes them one at a time with a timeout. TakeFrame, Reset and Closing share one cancellation
 * token source, so another thread can wake a blocked consumer.
 */
using Pritatia.Efi.Logging;
using Pritatia.Efi.UsbCan;
using System.Collections.Concurrent;

namespace Pritatia.Efi.Comms.Transport.Can
{
    internal class RawStreamBuffer
    {
        #region Fields
        internal CancellationTokenSource _cancellationTokenSource = null!;
        internal int _errorCount;
        private IPritatiaLogger _logger;
        #endregion //Fields

        #region Construction

        internal RawStreamBuffer(IPritatiaLoggerProvider logProvider)
        {
            this._logger = logProvider.GetLogger("RawCAN");
            this._buffer = new BlockingCollection<CombinedFrame>(new ConcurrentQueue<CombinedFrame>());
            this.Reset();
        }

        /// <summary>
        /// Disposes the queue, and logs first if the buffer is still marked valid.
        /// </summary>
        ~RawStreamBuffer()
        {
            if (this.Valid)
            {
                _logger.Info("Destructor while valid");
            }
            this._buffer.Dispose();
        }
        #endregion //Construction

        internal struct CombinedFrame
        {
            public UsbCanDriver.CanFrame frameInfo;
            public byte[]? dataBytes;
        }

        internal bool Valid { get; set; }

        internal BlockingCollection<CombinedFrame> _buffer { get; set; }

        /// <summary>
        /// Cancels the current token, so a TakeFrame blocked on it throws
        /// OperationCanceledException. It then installs a fresh token and clears the error count.
        /// Frames already queued are kept.
        /// </summary>
        internal void Reset()
        {
            if (this._cancellationTokenSource != null)
            {
                this._cancellationTokenSource.Cancel();
            }

            this._cancellationTokenSource = new CancellationTokenSource();
            this._errorCount = 0;
        }

        /// <summary>
        /// Marks the buffer invalid and cancels pending takes without replacing the token, so later
        /// TakeFrame calls see a cancelled token until Reset.
        /// </summary>
        internal void Closing()
        {
            this.Valid = false;
            if (this._cancellationTokenSource != null)
            {
                this._cancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Returns false if no frame arrives within timeout milliseconds; -1 waits without limit.
        /// </summary>
        internal bool TakeFrame(out CombinedFrame dataFrame, int timeout)
        {
            return this._buffer.TryTake(out dataFrame, timeout, this._cancellationTokenSource.Token);
        }
    }
}
