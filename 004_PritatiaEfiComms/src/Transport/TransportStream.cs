/*
 * Presents one endpoint of a transport as a forward-only Stream. Reads, writes and the read
 * timeout go to the transport together with the bound endpoint, and Close releases the endpoint on
 * the transport. Seeking, Position and Length are not supported.
 */
using Pritatia.Efi.Sdk;
using Pritatia.Efi.Comms.Endpoints;

namespace Pritatia.Efi.Comms.Transport
{
    public class TransportStream : Stream
    {
        internal ITransport? _transport;
        internal EndpointDescriptor _endpoint;

        private bool _disposed;

        internal TransportStream(ITransport trans, EndpointDescriptor endpoint)
        {
            // Both arguments are required; if either is null, CommunicationsException is thrown.
            if (trans == null || endpoint == null)
            {
                throw new CommunicationsException(Sdk.Errors.CommsInvalidUse, $"Transport Stream, Invalid argument ({trans},{endpoint})");
            }
            this._transport = trans;
            this._endpoint = endpoint;
        }

        public override int ReadTimeout
        {
            // After Close this gives -1, the value Stream uses for an infinite timeout.
            get => this._transport?.Timeout ?? -1;
            set
            {
                if (this._transport != null)
                {
                    this._transport.Timeout = value;
                }
            }
        }

        public override bool CanTimeout => true;

        /// <summary>
        /// Valid only before Close, which clears the transport.
        /// </summary>
        public override bool CanRead => this._transport!.Connected;

        public override bool CanSeek => false;

        public override bool CanWrite => this._transport!.Connected;

        public override void Flush()
        {
            // Nothing to do.
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // A closed stream or a zero count returns 0 without touching the transport; Stream
            // readers take 0 as end of stream.
            if (this._transport != null && count > 0)
            {
                return this._transport.Read(this._endpoint, buffer, offset, count);
            }
            return 0;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // After Close the write is dropped without error.
            this._transport?.Write(this._endpoint, buffer, offset, count);
        }

        /// <summary>
        /// Releases the endpoint before dropping the transport; base.Close then runs Dispose(true).
        /// A second Close releases nothing more, since the transport is already null.
        /// </summary>
        public override void Close()
        {
            this._transport?.Close(this._endpoint);
            this._transport = null;
            base.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (this._disposed)
            {
                return;
            }

            base.Dispose(disposing);
        }


        #region Not Supported

        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public override long Length { get => throw new NotSupportedException(); }
		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
		public override void SetLength(long value) => throw new NotSupportedException();
		#endregion
	}
}
