namespace Pritatia.Efi.Comms.Protocol;

/// <summary>
/// Command kinds; Invalid is zero, so an unset value is never Read.
/// </summary>
internal enum CommandTypes
{
    Invalid = 0,
    Read,
    Write,
    Crc,
}
