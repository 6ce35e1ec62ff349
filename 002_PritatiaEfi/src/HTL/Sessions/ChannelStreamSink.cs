/*
 * Background thread that reads channel records from a stream and raises an event for each one.
 * Every record is an eight-byte ChannelStreamHeader followed by a payload of the length given in
 * that header. Run calls ConsumeSingleChannel repeatedly; a failed read, the end of the stream or
 * any exception calls Stop. Eight-byte payloads are decoded either as an RTC clock value or as a
 * float with status flags, and payloads of any other length are read and discarded. ReadAll
 * observes the cancellation token, and Dispose closes and releases the source stream.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Pritatia.Efi.HTL.Protocol;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.HTL.Sessions
{
    public class ChannelStreamSink : PritatiaThread, IChannelEventSource
    {
        public event ChannelUpdateHandler ChannelUpdate;
        public event RtcUpdateHandler RtcUpdate;
        public event ChannelStatusChangedHandler ChannelStatus;

        private byte[] _internalBuffer;
        private byte[] _internalChannelHeaderBuffer;
        private Stream _channelSource;
        /// <summary>
        /// Byte positions of the float value and its status word within an eight-byte channel
        /// payload.
        /// </summary>
        private const int ChannelFloatOffset = 0;
        private const int ChannelStatusOffset = 4;
        /// <summary>
        /// Set after the first unsupported record size, so that warning is logged only once per
        /// sink.
        /// </summary>
        private bool _warnedOfNotSupported;

        public ChannelStreamSink(Stream channelStream, System.Threading.CancellationToken cancelTok) : base(cancelTok, background: true)
        {
            // Holds one ChannelStreamHeader: the channel id in bytes 0-3 and the payload length in
            // bytes 4-7.
            _internalChannelHeaderBuffer = new byte[8];
            // Large enough for the biggest value type; record sizes other than HeaderSize are
            // skipped by reading through this buffer in chunks.
            _internalBuffer = new byte[PritatiaBitConverter.MaxTypeByteSize];
            _channelSource = channelStream;
        }
        /// <summary>
        /// When disposing, closes and disposes the source stream and then clears the field. Run
        /// also closes the stream when its loop ends.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                PritatiaLogger.InternalLogger.Warning("Close ChnlSource:"+_channelSource?.ToString());
                Console.WriteLine("cls1");
                _channelSource.Close();
                Console.WriteLine("cls2");
                _channelSource.Dispose();
                Console.WriteLine("cls3");
                _channelSource = null;
                Console.WriteLine("DONE CLEANING UP SINK");
            }

            base.Dispose(disposing);

		}

		/// <summary>
		/// Every failure path, whether a false return or a caught exception, calls Stop before the
		/// loop checks Running again.
		/// </summary>
		protected override void Run()
        {
  			while (Running)
            {
                try
                {
                    if (!ConsumeSingleChannel())
                    {
                        PritatiaLogger.InternalLogger.Warning("Failed to read channel");
                        this.Stop();
                    }
                }
                catch(System.IO.EndOfStreamException e)
                { PritatiaLogger.InternalLogger.Warning("WTF chsnk EOF:"+e.Message);
                    this.Stop();
                }
                catch(System.OperationCanceledException e) {
                    // Cancellation is expected at shutdown, so it is logged only when the token
                    // was not actually cancelled.
                    if (!CancelToken.IsCancellationRequested) PritatiaLogger.InternalLogger.Warning("chsink NOT cancelled but:" + e.Message);
                    this.Stop();
                }
                catch (Exception e) { PritatiaLogger.InternalLogger.Warning("WTF Channel Sink - dont' ignore exceptions!  :" + e.Message+" "+e.GetType().ToString());
                    this.Stop();
                }
            }
            _channelSource.Close();
            PritatiaLogger.InternalLogger.Info("ChSnk exiting:" + CancelToken.IsCancellationRequested.ToString());
		}
		
		private bool ReadAll(Byte[] buffer)
        {
            return ReadAll(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Reads exactly size bytes into buffer at offset, looping because ReadAsync can return
        /// fewer bytes than requested. For example, with size 8 and reads of 5 and then 3 bytes,
        /// read reaches 8 and the method returns true. It returns false at end of stream (after
        /// calling Stop), and also when the loop exits early because the thread stopped or
        /// cancellation was requested.
        /// </summary>
        private bool ReadAll(Byte[] buffer,int offset, int size)
        {
            int read = 0;
            Task<int> task;
            while (Running && !CancelToken.IsCancellationRequested && (read < buffer.Length && read < size))
            {
                task = _channelSource.ReadAsync(buffer, read + offset, size -read, CancelToken);
                // If the token is cancelled, Wait throws OperationCanceledException, which Run
                // catches.
                task.Wait(CancelToken);
                // A ReadAsync result of zero means the end of the stream was reached.
                if (task.Result > 0)
                {
                    read += task.Result;
                }
                else // EOF REACHED
                {
                    PritatiaLogger.InternalLogger.Warning("chsnk EOS:" + CancelToken.IsCancellationRequested.ToString());
                    this.Stop();
                    return false;
                }
            }
            return read == size;
        }
        /// <summary>
        /// Returns true when one whole record was read and then either raised as an event or
        /// skipped; returns false when the header or the payload could not be read in full.
        /// </summary>
        private bool ConsumeSingleChannel()
        {
            bool fGood = false;

            if (ReadAll(_internalChannelHeaderBuffer))
            {
                Sdk.Channels channel = ChannelBitConverter.ToChannel(BitConverter.ToUInt32(_internalChannelHeaderBuffer, ChannelStreamHeader.ChannelIdOffset));
                // The length is read as a signed Int32, so a negative value skips the discard loop
                // below and the record counts as consumed without any payload being read.
                int channelDataSize = BitConverter.ToInt32(_internalChannelHeaderBuffer, ChannelStreamHeader.LengthOffset);
                // Only 8-byte records are handled: a float plus a uint32 status, or one 64-bit
                // clock value. Other records are read past and discarded, so the stream stays
                // aligned.
                if (channelDataSize != ChannelStreamHeader.HeaderSize)
                {
                    if (!_warnedOfNotSupported)
                    {
                        PritatiaLogger.InternalLogger.Warning("Not supporting non float channels right now:" + channelDataSize + " for " + channel);
                        _warnedOfNotSupported = true;
                    }
                    int remaining = channelDataSize;
                    fGood = true;
                    while (fGood && remaining > 0)
                    {
                        // Discards the payload in chunks that fit the buffer. For example, with an
                        // 8-byte buffer a 20-byte payload is read as 8, 8 and then 4 bytes.
                        int chunk = Math.Min(remaining, _internalBuffer.Length);
                        fGood = ReadAll(_internalBuffer, 0, chunk);
                        remaining -= chunk;
                    }
                } else if (ReadAll(_internalBuffer, 0, channelDataSize))
                {
                    if (channel == Sdk.Channels.HTL_CH_ID_RTC)
                    {
                        Int64 val;
                        // The RTC payload is read as an unsigned 64-bit value and cast to Int64
                        // for RtcUpdateHandler.
                        val = (Int64)BitConverter.ToUInt64(_internalBuffer, 0);
                        if (RtcUpdate != null) RtcUpdate(val);
                    }
                    else
                    {
                        Single val;
                        UInt32 flags;
                        val = BitConverter.ToSingle(_internalBuffer, 0);
                        // The float is at byte 0 and the status flags start at byte 4.
                        flags = BitConverter.ToUInt32(_internalBuffer, sizeof(UInt32));
                        if (ChannelUpdate != null) ChannelUpdate(channel, val, flags);
                    }
                    fGood = true;
                }
            }

            return fGood;
        }
    }
}
