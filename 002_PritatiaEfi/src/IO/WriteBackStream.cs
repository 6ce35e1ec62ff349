/*
 * Buffers a target stream in memory so that reads and writes use a MemoryStream and the target is
 * written only on Commit. The first Read, Write, CopyTo or Buffer access copies the whole target
 * into the buffer once. Later writes change only the buffer and set CommitRequired. Commit copies
 * the whole buffer back to the target from position 0 and then restores the position. Buffer and
 * target positions are moved together throughout.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Pritatia.Efi.IO
{
    public class WriteBackStream : Stream
    {
        Stream _targetStream;
        MemoryStream _bufferStream;
        /// <summary>
        /// Set once by Verify; after that the buffer is never reloaded from the target.
        /// </summary>
        bool initialized = false;

        /// <summary>
        /// Accessing this forces the one-time load from the target.
        /// </summary>
        public Stream Buffer { get { Verify(); return _bufferStream; } }
        public bool CommitRequired { get; private set; }
        public WriteBackStream(Stream targetStream)
        {
            _targetStream = targetStream;
            _bufferStream = new MemoryStream();
        }

        public override bool CanRead
        {
            get { return _targetStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return _targetStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return _targetStream.CanWrite; }
        }

        public override long Length
        {
            // Returns the target's length, which does not include uncommitted writes that extend
            // past its end.
            get { return _targetStream.Length; }
        }

        public override long Position {
            get
            {
                return _bufferStream.Position;
            }
            set
            {
                _bufferStream.Position = value;
                _targetStream.Position = value;
            }
        }

        /// <summary>
        /// Writes the buffer's full length starting at target offset 0, then flushes the target and
        /// clears CommitRequired.
        /// </summary>
        public void Commit()
        {
            _bufferStream.Flush();

            // Write complete buffer entries to target
            long curPos = _bufferStream.Position;
            // Setting this.Position moves both streams, so the copy starts from buffer offset 0
            // and lands at target offset 0.
            this.Position = 0;
            _bufferStream.CopyTo(_targetStream);
            this._targetStream.Flush();
            // Restores the caller's position in both streams after the copy has moved them to the
            // end.
            this.Position = curPos;
            CommitRequired = false;
        }

        /// <summary>
        /// Nothing reaches the target here; only Commit writes buffered data.
        /// </summary>
        public override void Flush()
        {
            _bufferStream.Flush();
            _targetStream.Position = _bufferStream.Position;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            this.Verify();
            var sz = _bufferStream.Read(buffer, offset, count);
            _targetStream.Position = _bufferStream.Position;
            return sz;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // The seek is resolved against the target, so SeekOrigin.End is relative to the
            // target's length, and the buffer then follows that position.
            long pos = _targetStream.Seek(offset, origin);
            _bufferStream.Position = pos;
            return pos;
        }

        public override void SetLength(long value)
        {
            _targetStream.SetLength(value);
            _bufferStream.SetLength(value);
        }

        // Filling the internal buffer with data, once during initialization
        // Reduces wear on flash
        private void Verify()
        {
            // Saves the target position and restores it afterwards, because copying moves the
            // target to its end.
            if (!initialized)
            {
                long pos = _targetStream.Position;
                this.Position = 0;
                this._targetStream.CopyTo(this._bufferStream);
                this.Position = pos;
                initialized = true;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            Verify();
            _bufferStream.Write(buffer, offset, count);
            // For now, we're just going to always seek
            // target so reads will work
            _targetStream.Position = Math.Min(_targetStream.Length, _bufferStream.Position);
            CommitRequired = true;
        }
        /// <summary>
        /// Closing also closes the target, so this stream owns the target passed to the
        /// constructor.
        /// </summary>
        public override void Close()
        {
            _targetStream.Close();
            _bufferStream.Close();
        }

        public override void CopyTo(Stream destination, int bufferSize)
        {
            this.Verify();
            // Copies only from the current buffer position to the end, then moves the target to
            // the same position.
            this._bufferStream.CopyTo(destination, bufferSize);
            this._targetStream.Position = this._bufferStream.Position;
        }

        protected override void Dispose(bool disposing)
        {
            _targetStream.Dispose();
            _bufferStream.Dispose();
        }
    }
}
