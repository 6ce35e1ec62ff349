namespace Pritatia.Efi.Comms.Modules;

/// <summary>
/// Internal logging contract: a directory lookup, plus start and stop calls returning success
/// flags.
/// </summary>
internal interface IEfiLogging
{
    object GetHefiDirectory();

    bool LogStart();
    bool LogStop();
}
