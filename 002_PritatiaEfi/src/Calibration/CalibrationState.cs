/*
 * Calibration states; Invalid is 0, so an uninitialized field of this type reads as Invalid.
 */
namespace Pritatia.Efi.Calibration;

public enum CalibrationState
{
  Invalid = 0,
  Uninitialized = 1,
  Unknown = 2,
  Busy = 3,
  Equivalent = 4,
  Differences = 5,
}
