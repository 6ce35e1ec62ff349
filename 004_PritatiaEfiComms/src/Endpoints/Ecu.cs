using Pritatia.Efi.Logging;

namespace Pritatia.Efi.Comms.Endpoints
{
    /// <summary>
    /// Endpoint for the ECU products (FlatTwin2, InlineFour*, Omni*): module control over its stream.
    /// </summary>
    internal class Ecu : SubTypedEndpoint
    {
        internal Ecu(EndpointProvider provider, IPritatiaLoggerProvider loggerProvider)
            : base(provider, loggerProvider)
        {
        }
    }
}
