/*
 * Pairs a firmware updater with the cancellation source whose token it was built with, so the
 * update can be cancelled through CancellationTokenSrc and both are released by one Dispose.
 */
using Pritatia.Efi.Comms.Modules;
using Pritatia.Efi.Logging;

namespace Pritatia.Efi.Comms.Endpoints;

internal class FirmwareUpdateContext : IDisposable
{
	private bool disposedValue;

	internal FirmwareUpdateContext(IEfiFirmwareUpdate module, Stream firmwareStream)
	{
		CancellationTokenSrc = new CancellationTokenSource();
		// No logger is passed to the updater.
		FirmwareUpdater = new FirmwareUpdater(module, firmwareStream, CancellationTokenSrc.Token, (IPritatiaLogger)null);
	}

	internal FirmwareUpdater FirmwareUpdater { get; }

	internal CancellationTokenSource CancellationTokenSrc { get; }

	protected virtual void Dispose(bool disposing)
	{
		if (!disposedValue)
		{
			if (disposing)
			{
				// The updater is disposed before the token source whose token it holds.
				FirmwareUpdater?.Dispose();
				CancellationTokenSrc?.Dispose();
			}
			disposedValue = true;
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}
