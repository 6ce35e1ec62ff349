/*
 * Shared transport settings: CAN read timeouts and sleeps in milliseconds, the serial that
 * CanIdProvider hands out, and the USB-CAN write block size and delay.
 */
namespace Pritatia.Efi.Comms.Transport
{
  /// <summary>
  /// Constant values used by the transports.
  /// </summary>
  internal class Constants
  {
    internal const uint SyncU32LE = 0xF2493722u;
    internal const int DefaultCanReadTimeout = 1000;
    internal const int DefaultCanReadChillTimeMs = 1000;
    internal const int DefaultCanNoDataReadyEventSleepMs = 20;
    internal const int DefaultCanSerial = 291;
    internal const int DefaultUsbCanWriteBlockSize = 256;
    internal const int DefaultUsbCanWriteBlockDelayMs = 3;
  }
}
