namespace Pritatia.Efi.Comms.Transport;

using Endpoints;

/// <summary>
/// Void callback taking EndpointAvailableArgs; ITransport's EndpointAvailable event uses this
/// signature.
/// </summary>
public delegate void EndpointAvailableHandler (EndpointAvailableArgs args);
