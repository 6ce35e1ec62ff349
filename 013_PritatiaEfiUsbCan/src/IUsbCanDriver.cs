/*
 * Declares the USB-CAN driver contract: opening a device, error and version queries, CAN frame
 * writes and reads, bit timing, bit rate, filters and device listing. Timing, filter and frame
 * values use structures nested in UsbCanDriver.
 */
namespace Pritatia.Efi.UsbCan
{
    public interface IUsbCanDriver 
    { 
        void Init();

        // --- Open ---
        bool Open();
        bool Open(string deviceString);
        bool IsOpen();

        // --- Error ---
        uint GetLastError();

        // --- Timeout ---
        bool SetTimeout();

        // --- Bootloader ---
        bool EnterBootloader();

        // --- FirmwareVersion ---
        uint GetFirmwareVersion();

        // --- Write ---
        bool Write(uint id, bool ide, bool rtr, byte[] data, int offset, byte length);
        /// <summary>
        /// These overloads omit the ide and rtr flags, the offset and length slice, or the data;
        /// what stands in for them is left to the implementation.
        /// </summary>
        bool Write(uint id, bool ide, bool rtr, byte[] data);
        bool Write(uint id, byte[] data, int offset, byte count);
        bool Write(uint id, byte[] data);
        bool Write(uint id);

        // --- Read ---
        bool Read(ref UsbCanDriver.CanFrame frameInfo, byte[] data);
        bool Read(ref uint id, byte[] data, int offset, ref byte length);

        // --- DriverVersion ---
        uint GetDriverVersion();

        // --- Bitrate ---
        uint GetBitRate();
        bool GetBitTiming(ref UsbCanDriver.usbcan_timing_settings_t timing);
        bool SetBitTiming(ref UsbCanDriver.usbcan_timing_settings_t timing);
        uint CalculateBitRate(ref UsbCanDriver.usbcan_timing_settings_t timing);
        bool SetBitRate(uint rate);

        // --- Filter ---
        bool GetFilter(ushort index, out UsbCanDriver.usbcan_filter_def_t filter);
        bool SetFilter(ushort index, ref UsbCanDriver.usbcan_filter_def_t filter);

        // --- Device Listing ---
        uint ListDevices(ref string[] devices);
    }
}
