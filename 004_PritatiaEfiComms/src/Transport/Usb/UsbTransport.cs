/*
 * Implements ITransport for the USB serial transport kind. Type reports UsbSerial, but every other
 * property accessor and method throws NotSupportedException. Nothing in this class raises the two
 * events. Dispose only records that it has run.
 */
using Pritatia.Efi.Comms.Endpoints;

namespace Pritatia.Efi.Comms.Transport.Usb
{
    internal class UsbTransport : ITransport, IDisposable
    {
        #region ITransport Interface Implementation

        public TransportTypes Type => TransportTypes.UsbSerial;

        public int Timeout
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public bool Available
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public bool Connected => throw new NotSupportedException();

        public string Id => throw new NotSupportedException();

        public int Overhead => throw new NotSupportedException();

        /// <summary>
        /// Declared to meet the ITransport contract; this class never raises either event.
        /// </summary>
        public event EndpointAvailableHandler? EndpointAvailable;

        public event EventHandler<EventArgs>? LinkEvents;

        public bool Connect()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws instead of returning null, so callers that treat null as an unavailable endpoint
        /// get an exception here.
        /// </summary>
        public TransportStream? Open(EndpointDescriptor e)
        {
            throw new NotSupportedException();
        }

        public int Read(EndpointDescriptor e, byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public void Write(EndpointDescriptor e, byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public bool Disconnect()
        {
            throw new NotSupportedException();
        }

        public void Close(EndpointDescriptor endpointId)
        {
            throw new NotSupportedException();
        }

        public bool SetBitrate(uint targetBitrate)
        {
            throw new NotSupportedException();
        }

        public uint GetBitrate()
        {
            throw new NotSupportedException();
        }

        public void Advertise()
        {
            throw new NotSupportedException();
        }
        #endregion


        #region IDisposable Support
        private bool disposedValue;

        /// <summary>
        /// No resources are held. The flag only makes repeated calls harmless.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                this.disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            this.Dispose(true);
        }
        #endregion
    }
}
