using Pritatia.Efi.Comms.Modules;
using Pritatia.Efi.Comms.Protocol;
using Pritatia.Efi.Comms.Transport;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Sdk;
using System;
using System.IO;

namespace Pritatia.Efi.Comms.Endpoints
{
    /* This class offers most of the low-level functionality (Will return null on errors)*/
    internal abstract class Endpoint : IEfiEndpoint, IDisposable
    {
        internal IPritatiaLogger _logger;
        internal Stream TransportStream { get; private set; }
        // we are using 'LowLevel control' from here onwards, allow downlayers to change high-order as needed
        protected virtual byte HighOrderProtocolByte => (byte)SerialCommand.GetDeviceType(TransportStream);

        protected EndpointProvider Provider { get; }

        internal Endpoint(EndpointProvider provider, IPritatiaLoggerProvider loggerProvider)
        {
            _logger = loggerProvider.GetLogger(nameof(Endpoint));
            this.Provider = provider;
            this.Module = new PritatiaModule(false);
        }
        /// <summary>
        /// The module this endpoint is connected to.
        /// </summary>
        public PritatiaModule Module { get; internal set; }

        /// <summary>
        /// Used to determine if the device is still available.
        /// </summary>
        public bool Available => TransportStream is not null &&
            TransportStream.CanRead && TransportStream.CanWrite;

        /// <summary>
        /// uses the parameter stream with type 'UserScratch'
        /// </summary>
        public Stream UserScratchStream => GetParameterStream(ParameterGroups.UserScratch);

        /// <summary>
        /// Creates a stream over the module memory of the given parameter group.
        /// The stream MTU is reduced by the transport overhead when the module reports an MTU.
        /// </summary>
        /// <returns>The stream for the parameter group</returns>
        public Stream GetParameterStream(ParameterGroups group)
        {
            // we are using our low level transport layer
            ModuleMemoryStream stream = new(HighOrderProtocolByte, group, TransportStream, _logger);
            // A zero MTU means the module reported none, so the stream keeps its own default MTU.
            if (this.Module is not null && this.Module.Mtu != 0)
            {
                int overhead = 0;
                // Only the package transport stream reports a framing overhead; any other stream
                // is treated as adding none.
                if (TransportStream is Pritatia.Efi.Comms.Transport.TransportStream)
                    overhead = (TransportStream as TransportStream)!._transport.Overhead;

                // The stream payload must fit inside one transport frame, e.g. a module MTU of 256
                // with an overhead of 6 leaves 250 bytes.
                stream.Mtu = this.Module.Mtu - overhead;
            }
            return stream;
        }

        /// <summary>
        /// uses the transport layer to request the CRC
        /// </summary>
        /// <returns>The 4 byte CRC of the input range</returns>
        public byte[] GetHash(ParameterGroups icf, uint offset, uint length)
        {
            // Set the command for the device type and command
            uint command = SerialCommand.ToMemoryCommand(HighOrderProtocolByte,
                icf, CommandTypes.Crc);

            // An empty result stands for a failed or empty transaction and becomes null, matching
            // the null-on-error contract of this class.
            byte[] result = Transaction.TryExecute(TransportStream, command,
                offset, length, ignoreTTag: true, logger: _logger);
            if (result.Length > 0)
                return result;

            return null;
        }

        /// <summary>
        /// Queries the module info.
        /// </summary>
        internal static PritatiaModule QueryModule(Stream transportStream,
            IPritatiaLogger logger)
        {
            // Set the command for the device type and command
            uint command = SerialCommand.ToCommand(
                SerialCommand.GetDeviceType(transportStream),
                PritatiaModuleCommands.ModuleInfo, CommandTypes.Read);

            // The device type is read from the given stream because this static query runs before
            // any endpoint is connected.
            byte[] result = Transaction.TryExecute(transportStream, command, ignoreTTag: true, logger: logger);
            if (result.Length > 0)
                return PritatiaModule.FromModuleInfo(result, 0, result.Length);

            return null;

        }

        public void Connect(Stream transportStream, PritatiaModule module)
        {
            // The module may be null here, so the log line then ends after the colon.
            _logger.Info("Connect to transport:" + module?.ToString());

            // The module and stream are stored as given, with no check that the module came from
            // this stream.
            this.Module = module;
            TransportStream = transportStream;
        }

        public void Disconnect()
        {
            if (TransportStream is not null)
            {
                // log out we changed
                _logger.Info("Discnct fr trnsprt:" + Module?.ToString());

                // close stream in case anything is pending
                TransportStream?.Close();
                // Clearing the stream makes Available report false and lets a second Disconnect or
                // Dispose skip the close.
                TransportStream = null;
            }

            // Resetting to a fresh module stops stale module data, such as its MTU, from being
            // used after disconnecting.
            this.Module = new PritatiaModule(false);
        }

        public override string ToString()
        {
            return $"{GetType().Name}:{Module}";
        }

        public void Dispose()
        {
            // Disposing only disconnects, so an endpoint can still be connected again afterwards.
            Disconnect();
        }
    }
}
