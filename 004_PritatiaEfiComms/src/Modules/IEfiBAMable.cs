namespace Pritatia.Efi.Comms.Modules;

/// <summary>
/// Implementers hand out their bootloader image as a readable Stream.
/// </summary>
public interface IEfiBAMable
{
    Stream GetBootloader();
}
