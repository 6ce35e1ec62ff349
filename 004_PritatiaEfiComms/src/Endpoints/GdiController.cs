/*
 * Runs firmware updates for this endpoint: Update tells the provider the update is starting, then
 * hands the stream to a GDIBootloaderUpdate. Progress reaches subscribers through
 * RaiseStatusChanged, which logs handler exceptions instead of rethrowing them.
 */
using Pritatia.Efi.Comms.Modules;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Objects;

namespace Pritatia.Efi.Comms.Endpoints;

internal class GdiController : SubTypedEndpoint, IEfiFirmwareUpdate
{
	internal GdiController(EndpointProvider provider, IPritatiaLoggerProvider loggerProvider)
		: base(provider, loggerProvider)
	{
	}

	public event FirmwareUpdateStatusHandler? StatusUpdate;

	public bool RequiresKeyCycleAfterUpdate => true;

	public bool TransportMuteRequired
	{
		get
		{
			// A known module below 3.1.0 returns false; a null module returns true.
			if (!(Module == null) && Module.FirmwareVersion < FirmwareVersion.Parse("3.1.0"))
			{
				return false;
			}
			return true;
		}
	}

	public void Update(Stream firmwareStream, CancellationToken cancellationToken)
	{
		Provider.NotifyBeginFirmwareUpdate(this);
		new GDIBootloaderUpdate(this, firmwareStream).Update(cancellationToken);
	}

	public void RaiseStatusChanged(long progress, string description)
	{
		try
		{
			this.StatusUpdate?.Invoke(progress, description);
		}
		catch (Exception ex)
		{
			// Logged so a failing subscriber cannot abort the update that raised the status.
			Provider._logger.Error("stat chg:" + ex.Message);
		}
	}

	public override string ToString()
	{
		return "GDIEndpntInstance";
	}
}
