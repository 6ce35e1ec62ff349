namespace Pritatia.Efi.Comms.Transport;

/// <summary>
/// Transport kinds; Test is zero, so an unset value means Test.
/// </summary>
public enum TransportTypes
{
    Test,
    Can,
    UsbCan,
    UsbSerial,
}
