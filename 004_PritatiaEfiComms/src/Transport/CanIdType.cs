namespace Pritatia.Efi.Comms.Transport;

/// <summary>
/// Distinguishes command ids (0) from data ids (1) as uint values.
/// </summary>
public enum CanIdType : uint
{
    Command = 0x0,
    Data = 0x1,
}
