/*
 * Display unit choices for boolean values; Boolean is 0.
 */
namespace Pritatia.Efi.Sdk;

public enum BooleanUnits
{
  Boolean,
  YesNo,
  Enable,
  Disable,
  Alert,
  OnOff,
  NOSEnable,
  TCCEnable,
}
