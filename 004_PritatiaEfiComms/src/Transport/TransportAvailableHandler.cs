namespace Pritatia.Efi.Comms.Transport;

/// <summary>
/// Callback signature taking TransportAvailableEventArgs and returning nothing.
/// </summary>
public delegate void TransportAvailableHandler (TransportAvailableEventArgs args);
