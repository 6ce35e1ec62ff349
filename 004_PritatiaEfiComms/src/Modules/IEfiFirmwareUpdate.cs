namespace Pritatia.Efi.Comms.Modules;

/// <summary>
/// Update consumes an image stream and honours a cancellation token; StatusUpdate reports progress,
/// and two flags describe post-update and transport needs.
/// </summary>
public interface IEfiFirmwareUpdate
{
    event FirmwareUpdateStatusHandler StatusUpdate;
    
    void Update (Stream firmwareStream, CancellationToken cancellationToken);
    
    void RaiseStatusChanged(long progress, string description);

    bool RequiresKeyCycleAfterUpdate { get; }
    bool TransportMuteRequired { get; }
}
