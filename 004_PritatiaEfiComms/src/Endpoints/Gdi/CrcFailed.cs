namespace Pritatia.Efi.Comms.Endpoints.Gdi;

/// <summary>
/// FirmwareUpdateException subtype adding nothing but a distinct type for catch clauses.
/// </summary>
public class CrcFailed : FirmwareUpdateException
{
    public CrcFailed (string message) : base (message)
    {}
}
