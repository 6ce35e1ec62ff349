namespace Pritatia.Efi.Comms.Endpoints;

/// <summary>
/// Exposes one nullable ModuleAvailable event, which may have no subscribers when raised.
/// </summary>
public interface IEndpointProvider
{
    public event ModuleAvailableHandler? ModuleAvailable;
}
