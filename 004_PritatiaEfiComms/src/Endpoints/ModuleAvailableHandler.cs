namespace Pritatia.Efi.Comms.Endpoints;

/// <summary>
/// Callback signature taking a ModuleAvailableEventArgs and returning nothing, used by
/// ModuleAvailable.
/// </summary>
public delegate void ModuleAvailableHandler (ModuleAvailableEventArgs args);
