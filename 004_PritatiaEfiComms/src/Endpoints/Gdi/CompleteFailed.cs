namespace Pritatia.Efi.Comms.Endpoints.Gdi;

/// <summary>
/// FirmwareUpdateException subtype whose constructor passes its message straight to the base.
/// </summary>
public class CompleteFailed : FirmwareUpdateException
{
    public CompleteFailed (string message) : base (message)
    {}
}
