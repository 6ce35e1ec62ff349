/*
 * CAN bus types; the not-in-use value is 255.
 */
namespace Pritatia.Efi.Sdk;

public enum CANBusTypes
{
  CANBUS_TYPE_PRITATIA_STANDARD,
  CANBUS_TYPE_RACEPAK,
  CANBUS_TYPE_PRITATIA_NOT_IN_USE = 255, // 0x000000FF
}
