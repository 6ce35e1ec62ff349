/*
 * Emulates a device channel stream by answering fixed-size reads from a translation table. A
 * 4-byte read returns the current channel id. An 8-byte read returns its value: elapsed stopwatch
 * milliseconds for the RTC channel, otherwise a random float in the low 4 bytes and zero in the
 * high 4. After each value the channel index advances, wrapping to 0 at the end of the table, and
 * the read sleeps 40 ms. Only the read path is implemented; the other stream members throw.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Pritatia.Efi.HTL;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.HTL
{
    /// <summary>
    /// A stream that implements the monitor setup protocol and generates
    /// channel stream data.
    /// </summary>
    public class EmulatedChannelSource : Stream
    {
        private uint _currChannelIndex;
        /// <summary>
        /// Set by the 4-byte read and checked by the next 8-byte read, so callers must alternate an
        /// id read with a value read.
        /// </summary>
        private Sdk.Channels _currChannel;
        private TranslationTable _htt;
        private Random _rand = new Random();
        /// <summary>
        /// Started in the constructor, so RTC values count milliseconds since construction.
        /// </summary>
        private Stopwatch _stopwatch = new Stopwatch();

        public EmulatedChannelSource(TranslationTable htt)
        {
            _currChannelIndex = 0;
            _currChannel = Sdk.Channels.HTL_CH_ID_RTC;
            _htt = htt;
            _stopwatch.Start();
        }

        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        public override long Length
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public override long Position
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public override void Flush()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// offset is ignored and data is always written at buffer[0]. count is returned unchanged,
        /// and counts other than 4 or 8 leave the buffer untouched.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            var cnt = count;
            if (count == 4)
            {
                // The index is scaled by 8 before lookup; for example, index 2 passes 16 to
                // ChannelAt.
                _currChannel = _htt.ChannelAt((ushort)_currChannelIndex * 8);
                Array.Copy(BitConverter.GetBytes((uint)_currChannel), buffer, 4);
            }
            else if (count == 8)
            {
                if (_currChannel == Sdk.Channels.HTL_CH_ID_RTC)
                {
                    Array.Copy(BitConverter.GetBytes(_stopwatch.ElapsedMilliseconds), buffer, 8);
                }
                else
                {
                    Array.Copy(BitConverter.GetBytes((float)_rand.NextDouble()), 0, buffer, 0, 4);
                    Array.Copy(BitConverter.GetBytes((int)0), 0, buffer, 4, 4);
                }
                _currChannelIndex++;
                // When the last channel has been served, the index resets to 0 and the channel
                // resets to RTC.
                if (_currChannelIndex == (uint)_htt.Channels.Length)
                {
                    _currChannelIndex = 0;
                    _currChannel = Sdk.Channels.HTL_CH_ID_RTC;
                }

                // Paces the stream to at most about 25 values per second.
                Thread.Sleep(40);
            }
            return cnt;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotImplementedException();
        }
    }
}
