/*
 * Reads one monitor packet of channel data from the module into a caller's buffer. It does this
 * with a single read transaction on the endpoint's transport stream, and it caps the request at
 * the module's advertised maximum monitor packet size.
 */
using Pritatia.Efi.Comms.Modules;
using Pritatia.Efi.Comms.Protocol;
using Pritatia.Efi.Configuration;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Objects;

namespace Pritatia.Efi.Comms.Endpoints
{
	internal class SubTypedEndpoint : Endpoint, IEfiControl
    {
        internal SubTypedEndpoint(EndpointProvider provider, IPritatiaLoggerProvider loggerProvider)
                              : base(provider, loggerProvider)
        {
        }

        /// <summary>
        /// Returns how many payload bytes were copied into buffer at offset. It returns zero when
        /// count is zero or when the transaction does not execute successfully.
        /// </summary>
        public int ReadChannels(byte[] buffer, int offset, int count)
        {
            int bytesRead = 0;
            uint size = (uint)count;

            // An oversized request is clamped and logged rather than rejected. For example, count
            // 512 against a maximum of 256 asks the module for only 256 bytes.
            if (count > Module.MaximumMonitorPacketSize)
            {
                _logger.Warning(count + " exceeds the advertised max channel packet size:" + Module.MaximumMonitorPacketSize);
                size = Module.MaximumMonitorPacketSize;
            }

            if (size > 0)
            {
                uint address = SerialCommand.ToCommand(SerialCommand.GetDeviceType(TransportStream), PritatiaModuleCommands.Monitor,
                                            CommandTypes.Read);

                using (Transaction t = new Transaction(TransportStream, address, 0, size, null))
                {
                    if (t.Execute(false, false))
                        bytesRead = t.GetResponsePayload(buffer, offset, count);
                }
            }

            return bytesRead;
        }
    }
}
