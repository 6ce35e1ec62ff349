namespace Pritatia.Efi.Comms.Transport;

/// <summary>
/// Bit flags; All is 0x07, the union of Error, RemoteTransmissionRequest and EFFSFF.
/// </summary>
[Flags]
public enum CanFlags : byte
{
    None = 0x00,
    Error = 0x01,
    RemoteTransmissionRequest = 0x02,
    EFFSFF = 0x04,
    All = 0x07,
}
