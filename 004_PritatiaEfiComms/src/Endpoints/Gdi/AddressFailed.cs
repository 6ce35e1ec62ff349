namespace Pritatia.Efi.Comms.Endpoints.Gdi;

/// <summary>
/// FirmwareUpdateException subtype that only forwards its message to the base constructor.
/// </summary>
public class AddressFailed : FirmwareUpdateException
{
    public AddressFailed (string message) : base (message)
    {}
}
