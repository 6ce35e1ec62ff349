namespace Pritatia.Efi.Comms.Modules;

/// <summary>
/// Internal ECU control contract; each of its three calls returns success as a bool.
/// </summary>
internal interface IEcu
{
    //Functionality;
    bool TpsAutoset (bool startstop);
    bool EngineShutdown();
    bool EngineStartup();
}
