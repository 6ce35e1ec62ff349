using System;
using System.IO;
using Pritatia.Efi.Objects;

namespace Pritatia.Efi.HTL.Protocol 
{
    /// <summary>
    /// Repsponsible for communications with the HTL server. This server exists either in another application, out of process,
    /// and uses a Named_Pipe (automatically created if needed as a fail-safe). Or it can exist as a .DLL in the same application behind the HTL Proxy
    /// with the same communications interface. (allowing for the protocol to be pipelined in on big happy process if so desired)
    /// </summary>
    internal class StreamServer
    {
        private Writer _messageWriter;
        private Reader _messageReader;
        private bool _connected;

        internal StreamServer (Stream serverMessageStream, Stream serverResponseStream)
        {
            _messageWriter = new Writer(serverMessageStream, PritatiaObjectContainerFlags.None);
            _messageReader = new Reader(serverResponseStream);
            // A connection needs both a writable message stream and a readable response stream.
            _connected = serverMessageStream.CanWrite & serverResponseStream.CanRead;

            // For pipes, the pipe's own connected state replaces the stream capability check.
            if (_connected) _connected = this.IsConnected;
        }

        public bool IsConnected
        {
            get
            {
                var isRead = _connected;
                var pipe = _messageWriter.BaseStream as System.IO.Pipes.PipeStream;

                // For streams that are not pipes, the stored flag is returned unchanged.
                if (pipe != null) isRead = pipe.IsConnected;

                return isRead;
            }
        }


        protected PritatiaSystemObject ReadResponse()
        {
            return _messageReader.ReadNext();
        }

        /// <summary>
        /// Returns null on any exception or unsuccessful response, so callers must check for null.
        /// </summary>
        internal Information Handshake(PritatiaUUID tuner)
        {
            var msg = new Message { Category = MessageCategories.HTL, MessageType = (Int16)HTLMessages.HandshakeSetup };
            Information info = null;

            try
            {
                _messageWriter.Write(msg);
                var response = _messageReader.ReadNext() as Message;

                // Only the first payload object is taken as the server information.
                if (response != null && response.IsSuccessfulResponse) info = response.PopPayload() as Information;
            }
            catch { }

            return info;
        }
    }
}
