/*
 * Endpoint descriptor for the USB serial transport that passes its type and id to the base
 * unchanged.
 */
using Pritatia.Efi.Comms.Endpoints;

namespace Pritatia.Efi.Comms.Transport.Usb
{
    internal class UsbEndpoint : EndpointDescriptor
    {
        public UsbEndpoint(EfiEndpointTypes type, uint id) : base(type, id)
        {
        }

        public override TransportTypes Transport => TransportTypes.UsbSerial;
    }
}
