// Stand-in for the USB-CAN adapter's native driver wrapper (Pritatia.Efi.UsbCan.UsbCanDriver): the
// frame, bit-timing and filter layouts the callers use. The adapter itself is a device; see
// UsbCanDriverBitWise and UsbCanBus for the in-memory bus that stands in for it.
namespace Pritatia.Efi.UsbCan
{
    public class UsbCanDriver
    {
        public struct CanFrame
        {
            public uint Id;
            public byte DataLength;
            public byte Extended;
            public byte RemoteRequest;
        }

        public struct usbcan_timing_settings_t
        {
            public byte ts1;
            public byte ts2;
            public byte sjw;
            public ushort prescaler;
        }

        public struct usbcan_filter_def_t
        {
            public byte enable;
            public uint mask;
            public uint identifier;
        }
    }
}
