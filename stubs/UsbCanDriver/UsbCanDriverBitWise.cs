// Stand-in for the adapter's optimised native driver (UsbCanDriverBitWise): implements IUsbCanDriver
// over the in-memory UsbCanBus. It keeps the filters and bit timing set on it, writes frames to
// the bus and reads queued frames back; it loads no native library.
using System;

namespace Pritatia.Efi.UsbCan
{
    public class UsbCanDriverBitWise : IUsbCanDriver, IDisposable
    {
        private const uint ClockHz = 48000000;
        private const int MaxFrameLength = 8;

        private readonly UsbCanDriver.usbcan_filter_def_t[] _filters = new UsbCanDriver.usbcan_filter_def_t[32];
        private UsbCanDriver.usbcan_timing_settings_t _timing = new() { ts1 = 10, ts2 = 5, sjw = 4, prescaler = 3 };
        private bool _open;

        public void Init()
        {
        }

        public bool Open()
        {
            _open = true;
            return true;
        }

        public bool Open(string deviceString) => Open();

        public bool IsOpen() => _open;

        public uint GetLastError() => 0;

        public bool SetTimeout() => _open;

        public bool EnterBootloader() => false;

        public uint GetFirmwareVersion() => 0;

        public uint GetDriverVersion() => 0;

        public bool Write(uint id, bool ide, bool rtr, byte[] data, int offset, byte length)
        {
            if (!_open || length > MaxFrameLength)
            {
                return false;
            }
            byte[] payload = new byte[length];
            Array.Copy(data, offset, payload, 0, length);
            UsbCanBus.Send(new UsbCanBus.Frame { Id = id, Extended = ide, RemoteRequest = rtr, Data = payload });
            return true;
        }

        public bool Write(uint id, bool ide, bool rtr, byte[] data) => Write(id, ide, rtr, data, 0, (byte)data.Length);

        public bool Write(uint id, byte[] data, int offset, byte count) => Write(id, true, false, data, offset, count);

        public bool Write(uint id, byte[] data) => Write(id, true, false, data, 0, (byte)data.Length);

        public bool Write(uint id) => Write(id, true, false, Array.Empty<byte>(), 0, 0);

        public bool Read(ref UsbCanDriver.CanFrame frameInfo, byte[] data)
        {
            if (!_open || !UsbCanBus.TryTake(out UsbCanBus.Frame f))
            {
                return false;
            }
            frameInfo.Id = f.Id;
            frameInfo.DataLength = (byte)f.Data.Length;
            frameInfo.Extended = f.Extended ? (byte)1 : (byte)0;
            frameInfo.RemoteRequest = f.RemoteRequest ? (byte)1 : (byte)0;
            Array.Copy(f.Data, data, f.Data.Length);
            return true;
        }

        public bool Read(ref uint id, byte[] data, int offset, ref byte length)
        {
            if (!_open || !UsbCanBus.TryTake(out UsbCanBus.Frame f))
            {
                return false;
            }
            id = f.Id;
            length = (byte)f.Data.Length;
            Array.Copy(f.Data, 0, data, offset, f.Data.Length);
            return true;
        }

        public uint GetBitRate() => CalculateBitRate(ref _timing);

        public bool GetBitTiming(ref UsbCanDriver.usbcan_timing_settings_t timing)
        {
            timing = _timing;
            return _open;
        }

        public bool SetBitTiming(ref UsbCanDriver.usbcan_timing_settings_t timing)
        {
            _timing = timing;
            return _open;
        }

        public uint CalculateBitRate(ref UsbCanDriver.usbcan_timing_settings_t timing)
        {
            uint quanta = (uint)(1 + timing.ts1 + timing.ts2);
            return timing.prescaler == 0 ? 0 : ClockHz / (timing.prescaler * quanta);
        }

        public bool SetBitRate(uint rate)
        {
            // The two rates the adapter is run at, with the timings the transport uses for them.
            UsbCanDriver.usbcan_timing_settings_t t = rate == 400000
                ? new() { ts1 = 9, ts2 = 2, sjw = 1, prescaler = 10 }
                : new() { ts1 = 10, ts2 = 5, sjw = 4, prescaler = 3 };
            return CalculateBitRate(ref t) == rate && SetBitTiming(ref t);
        }

        public bool GetFilter(ushort index, out UsbCanDriver.usbcan_filter_def_t filter)
        {
            filter = index < _filters.Length ? _filters[index] : default;
            return _open && index < _filters.Length;
        }

        public bool SetFilter(ushort index, ref UsbCanDriver.usbcan_filter_def_t filter)
        {
            if (!_open || index >= _filters.Length)
            {
                return false;
            }
            _filters[index] = filter;
            return true;
        }

        public uint ListDevices(ref string[] devices)
        {
            devices = new[] { "UsbCanBus" };
            return 1;
        }

        public void Dispose()
        {
            _open = false;
        }
    }
}
