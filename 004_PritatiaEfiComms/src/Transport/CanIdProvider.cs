namespace Pritatia.Efi.Comms.Transport
{
  /// <summary>
  /// Hands out CAN serial numbers.
  /// </summary>
  internal class CanIdProvider
  {
    internal CanIdProvider()
    {
    }

    /// <summary>
    /// Every caller gets the same serial; FreeSerial does nothing, so serials are never tracked.
    /// </summary>
    internal static short AllocateSerial()
    {
      return (short)Constants.DefaultCanSerial;
    }

    internal static void FreeSerial(short serial)
    {
    }
  }
}
