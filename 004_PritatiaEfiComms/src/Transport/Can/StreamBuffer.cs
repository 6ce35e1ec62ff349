/*
 * Rebuilds a byte stream from a sequence of CAN data frames and queues the bytes for a consumer
 * that reads them one at a time. HandleFrame walks a three-state cycle. First comes a sync frame
 * giving the packet length, then payload frames copied into the queue until that length is used
 * up, then a zero-length frame that closes the packet, after which it waits for sync again.
 * TakeByte draws from the queue with a timeout, and Reset and Closing cancel the shared token to
 * wake a blocked reader.
 */
using Pritatia.Efi.Logging;
using System.Collections.Concurrent;

namespace Pritatia.Efi.Comms.Transport.Can
{
    internal class StreamBuffer
    {
        #region Types
        enum PacketState { WaitingForSync, Payload, NullFrame }
        #endregion //Types

        #region Fields
        internal int PacketLength { get; set; }

        internal CancellationTokenSource _cancellationTokenSource = null!;
        private IPritatiaLogger _logger;
        /// <summary>
        /// Filter slot this buffer was created for; it is stored for the owner and not read here.
        /// </summary>
        internal UInt16 _allocatedCANFilterIndex;
        private int errorCount;
        #endregion //Fields

        #region Construction

        internal BlockingCollection<byte> _buffer { get; set; }
        
        internal StreamBuffer(UInt16 filterIndex, IPritatiaLoggerProvider loggerProvider)
        {
            this._logger = loggerProvider.GetLogger("HProto");
            this._allocatedCANFilterIndex = filterIndex;
            this._buffer = new BlockingCollection<byte>(new ConcurrentQueue<byte>());
            this.Reset();
            this.State = PacketState.WaitingForSync;
            this.Valid = true;
        }

        ~StreamBuffer()
        {
            if (this.Valid)
            {
                _logger.Info("Destructor while valid!");
            }
            this._buffer.Dispose();
        }
        #endregion //Construction

        /// <summary>
        /// Accepts only an 8-byte frame whose bytes 4-7 equal the fixed key. Bytes 0-3 hold a
        /// length in module byte order that includes 4 serial-number bytes, which are subtracted,
        /// so a length field of 20 gives 16. Any frame that fails these checks gives 0.
        /// </summary>
        private int StartOfDataFrame(CanFrameEvent canFrame)
        {
            int lng = 0;

            if (canFrame.Length == 8)
            {
                int length = (int)PritatiaBitConverter.ModuleToHostOrder(BitConverter.ToUInt32(canFrame.Payload, 0));
                UInt32 possibleUnLockKey = BitConverter.ToUInt32(canFrame.Payload, 4);

                // get rid of the serial number from the length
                length -= 4;

                if (possibleUnLockKey == 0xF2493722)
                {
                    lng = length;
                }
                else
                {
                    _logger.Warning($"invalid:cansof fr:{canFrame}");
                }
            }

            return (lng);
        }

        private PacketState State { get; set; }

        /// <summary>
        /// Return true when a valid beginning of message is found
        /// </summary>
        /// <param name="dataFrame"></param>
        /// <returns></returns>
        internal bool HandleFrame(CanFrameEvent dataFrame)
        {
            // True when a sync frame starts a packet, when a payload frame adds any bytes, or when
            // the closing frame is empty.
            bool dataFrameEncounteredAndFlushed = false;
            switch (this.State)
            {
                case PacketState.WaitingForSync:
                    {
                        PacketLength = StartOfDataFrame(dataFrame);
                        // Zero or a negative value, which includes any length field of 4 or less,
                        // counts as a missed sync and the state stays WaitingForSync.
                        if (PacketLength > 0)
                        {
                            this.State = PacketState.Payload;
                            dataFrameEncounteredAndFlushed = true;
                            errorCount = 0;
                        }
                        else
                        {
                            this._logger.Error($"Missed Sync:{dataFrame.Length}" +
                                $" err:{this.errorCount++}");
                        }
                        break;
                    }
                case PacketState.Payload:
                    {
                        {
                            // Takes at most the bytes still owed. With PacketLength 16, two full
                            // frames add 8 bytes each and the second brings it to 0.
                            int count = Math.Min(PacketLength, dataFrame.Length);
                            for (int i = 0; i < count; i++)
                            {
                                _buffer.Add(dataFrame.Payload[i]);
                            }
                            PacketLength -= count;                            

                            dataFrameEncounteredAndFlushed = count > 0;
                            // Any bytes beyond the packet length in the last frame are dropped and
                            // logged.
                            if (PacketLength == 0)
                            {
                                State = PacketState.NullFrame;
                                if(dataFrame.Length != count)
                                {
                                    this._logger.Error($"Dropped Bytes:{dataFrame.Length} v.s. {count}");
                                }
                            }
                            else if (dataFrame.Length == 0)
                            {
                                this._logger.Error($"***Error Condition:{PacketLength} {dataFrame} {this.errorCount++}");
                            }
                            else if (dataFrame.Length != 8)
                            {
                                this._logger.Error($"Expected full frame:{dataFrame.Length} v.s. {PacketLength} err:{this.errorCount++}");
                            }
                        }
                        break;
                    }
                case PacketState.NullFrame:
                    {
                        if (dataFrame.Length != 0)
                        {
                            this._logger.Error($"Error NULL:{PacketLength} {dataFrame.Length}");
                        }
                        else
                        {
                            dataFrameEncounteredAndFlushed = true;
                        }
                        // Whether or not the closing frame was empty, the next frame is treated as
                        // a possible sync.
                        State = PacketState.WaitingForSync;
                        break;
                    }
            }
            return dataFrameEncounteredAndFlushed;
        }

        /// <summary>
        /// Returns false on timeout; throws OperationCanceledException once Reset or Closing has
        /// cancelled the token.
        /// </summary>
        internal bool TakeByte(out byte abyte, int timeout)
        {
            return _buffer.TryTake(out abyte, timeout, this._cancellationTokenSource.Token);
        }

        internal bool Valid { get; set; }

        internal void Closing()
        {
            this.Valid = false;
            this._cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Wakes any blocked TakeByte and restarts the state machine. Bytes already queued stay in
        /// the queue.
        /// </summary>
        internal void Reset()
        {
            if (this._cancellationTokenSource != null)
            {
                this._cancellationTokenSource.Cancel();
            }
            this._cancellationTokenSource = new CancellationTokenSource();
            State = PacketState.WaitingForSync;
            PacketLength = 0;
            errorCount = 0;
        }
    }
}
