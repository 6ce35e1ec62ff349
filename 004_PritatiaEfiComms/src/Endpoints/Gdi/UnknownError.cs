namespace Pritatia.Efi.Comms.Endpoints.Gdi;

/// <summary>
/// FirmwareUpdateException subtype with no state beyond the message it forwards.
/// </summary>
public class UnknownError : FirmwareUpdateException
{
    public UnknownError (string message) : base (message)
    {}
}
