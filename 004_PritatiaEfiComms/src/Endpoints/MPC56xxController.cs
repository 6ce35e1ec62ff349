/*
 * Exposes the firmware-update interface for this controller. Its properties report that a key
 * cycle is required after an update and that the transport must be muted during it.
 * RaiseStatusChanged forwards progress and a description to any StatusUpdate subscribers and does
 * nothing when there are none.
 */
using Pritatia.Efi.Comms.Modules;
using Pritatia.Efi.Comms.Protocol;
using Pritatia.Efi.Configuration;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Objects;

namespace Pritatia.Efi.Comms.Endpoints
{
	internal class MPC56xxController : SubTypedEndpoint, IEfiFirmwareUpdate
	{
        internal MPC56xxController(EndpointProvider provider, IPritatiaLoggerProvider loggerProvider)
                              : base(provider, loggerProvider)
        {
        }

        public event FirmwareUpdateStatusHandler? StatusUpdate;

        public bool RequiresKeyCycleAfterUpdate { get { return true; } }
        public bool TransportMuteRequired { get { return true; } }

        public void Update(System.IO.Stream firmwareStream, CancellationToken cancelToken)
        {

        }

        public void RaiseStatusChanged(long progress, string description)
        {
            StatusUpdate?.Invoke(progress, description);
        }
    }
}
