/*
 * Presents two streams as one. Writes, flushes, seeks, length changes and position sets go to both
 * streams, and writes and flushes run concurrently before waiting for both to finish. Reads return
 * the primary's data. With verification on, the secondary is read in parallel into a scratch
 * buffer, and any difference in byte count or content throws. Without verification, the secondary
 * is read and discarded so its position keeps pace with the primary. Each capability flag is true
 * only if both streams support it.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Pritatia.Efi.IO
{
    public class StreamSplitterStream : Stream
    {
        private Stream _primary;
        private Stream _secondary;
        private bool _verifyOnRead;

        public StreamSplitterStream(Stream primary, Stream secondary, bool verifyOnRead)
        {
            _primary = primary;
            _secondary = secondary;
            _verifyOnRead = verifyOnRead;
        }

        public override bool CanRead => _primary.CanRead && _secondary.CanRead;

        public override bool CanSeek => _primary.CanSeek && _secondary.CanSeek;

        public override bool CanWrite => _primary.CanWrite && _secondary.CanWrite;

        /// <summary>
        /// Flushes first so buffered writes are counted, then throws if the two lengths differ.
        /// </summary>
        public override long Length
        {
            get
            {
                this.Flush();
                var exc = "Streams are not synchronized";
                if (_primary.Length != _secondary.Length)
                {
                    throw new Exception(exc);
                }
                return _primary.Length;
            }
        }

        public override long Position
        {
            get
            {
                // Reports only the primary's position; the secondary's position is not checked.
                return _primary.Position;
            }

            set
            {
                _primary.Position = value;
                _secondary.Position = value;
            }
        }
        public override void Flush()
        {
            Task t1 = _primary.FlushAsync();
            Task t2 = _secondary.FlushAsync();

            Task.WaitAll(t1, t2);
        }

        byte[] _syncBuffer;
        /// <summary>
        /// Allocates a 4 KiB scratch buffer on first use and reuses it for all later reads on this
        /// instance.
        /// </summary>
        private byte[] SyncBuffer { get {
                if(_syncBuffer == null)
                {
                    _syncBuffer = new byte[4*1024];
                }
                return _syncBuffer;
            } }


        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_verifyOnRead)
            {
                // The verification task
                Task<int> tPrimary = _primary.ReadAsync(buffer, offset, count);

                byte[] syncBuffer = SyncBuffer;
                // Reads larger than 4096 bytes get a temporary buffer for that call only; for
                // example, a count of 10000 allocates 10000 bytes.
                if(syncBuffer.Length < count)
                {
                    syncBuffer = new byte[count];
                }
                Task<int> tSecondary = _secondary.ReadAsync(syncBuffer, 0, count);

                Task.WaitAll(tPrimary, tSecondary);

                var exc = "Streams not synchronized";
                // A difference in byte count throws before any bytes are compared.
                if (tPrimary.Result != tSecondary.Result)
                {
                    throw new Exception(exc);
                }

                // Only the bytes actually read are compared, so a short read does not compare
                // bytes the read did not fill.
                for(int i=0;i<tPrimary.Result;i++)
                {
                    if (buffer[offset+i] != syncBuffer[i]){
                        throw new Exception(exc);
                    }
                }
                return tPrimary.Result;
            }
            // Without verification the secondary is read but not compared, so its position keeps advancing.
            int read = _primary.Read(buffer, offset, count);
            // Discards the secondary's bytes in chunks of at most 4096. For example, a 10000-byte
            // read takes chunks of 4096, 4096 and 1808. The loop stops early if the secondary
            // returns nothing.
            byte[] skipBuffer = SyncBuffer;
            int remaining = read;
            while (remaining > 0)
            {
                int n = _secondary.Read(skipBuffer, 0, Math.Min(remaining, skipBuffer.Length));
                if (n <= 0)
                {
                    break;
                }
                remaining -= n;
            }
            return read;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // The primary's result is returned; the secondary's new position is ignored.
            long seek = _primary.Seek(offset, origin);
            _secondary.Seek(offset, origin);
            return seek;
        }

        public override void SetLength(long value)
        {
            _primary.SetLength(value);
            _secondary.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Both writes read from the same caller buffer concurrently, so the caller must not
            // change it until the call returns.
            Task t1 = _primary.WriteAsync(buffer, offset, count);
            Task t2 = _secondary.WriteAsync(buffer, offset, count);

            Task.WaitAll(t1, t2);
        }
    }
}
