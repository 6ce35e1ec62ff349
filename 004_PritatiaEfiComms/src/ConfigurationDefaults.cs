namespace Pritatia.Efi.Comms
{
  /// <summary>
  /// Default values used for configuration of communications and firmware updates.
  /// </summary>
  internal class ConfigurationDefaults
  {
    internal const int DefaultUpdateRebootTimeout = 3000;
    internal const int DefaultMaximumUpdateImageSize = 65536;
    internal const int DefaultUpdateEraseBlockSize = 512;
    /// <summary>
    /// The block erase and block write times are in microseconds, for example 27000 µs is 27 ms for
    /// each 512-byte erase block.
    /// </summary>
    internal const int DefaultUpdateBlockEraseTimeUs = 27000;
    internal const int DefaultUpdateBlockWriteTimeUs = 11000;
    /// <summary>
    /// Verification time scales with image size: a full 65536-byte image is 64 KB, which at 1000 µs
    /// per KB gives 64 ms.
    /// </summary>
    internal const int DefaultVerifyTimePerKbUs = 1000;
  }
}
