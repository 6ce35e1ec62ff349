namespace Pritatia.Efi.Comms.Transport;

/// <summary>
/// Byte CAN endpoint ids; Dash and CalibrationDevice share 0x05, so a raw 0x05 names either.
/// </summary>
public enum CanEndpointIds : byte
{
    HighPriorityReserved = 0x00,
    HighPriorityReserved2 = 0x01,
    Ecu = 0x02,
    IlmorOdoBox = 0x03,
    SubTyped = 0x04,
    Dash = 0x05,
    CalibrationDevice = 0x05,
    OledHHC = 0x06,
    Broadcast = 0x07,
}
