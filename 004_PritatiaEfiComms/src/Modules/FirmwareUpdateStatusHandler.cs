namespace Pritatia.Efi.Comms.Modules;

/// <summary>
/// Progress callback receiving a long percent value and a text task description.
/// </summary>
public delegate void FirmwareUpdateStatusHandler (long percent, string taskDescription);
