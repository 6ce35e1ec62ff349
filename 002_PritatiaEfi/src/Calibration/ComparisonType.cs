/*
 * Comparison targets; None and Inactive alias Disabled, so all three equal 0 and the default.
 */
namespace Pritatia.Efi.Calibration;

public enum ComparisonType
{
  Disabled,
  Base,
  Other,
  None = Disabled,
  Inactive = Disabled,
}
