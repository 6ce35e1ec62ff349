namespace Pritatia.Efi.Comms.Endpoints.Gdi;

/// <summary>
/// FirmwareUpdateException subtype that only hands its message on to the base class.
/// </summary>
public class ErasedFailed : FirmwareUpdateException
{
    public ErasedFailed (string message) : base (message)
    {}
}
