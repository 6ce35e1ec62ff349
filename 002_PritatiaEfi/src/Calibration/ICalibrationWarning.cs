/*
 * A single mutable message for a calibration warning.
 */
namespace Pritatia.Efi.Calibration;

public interface ICalibrationWarning
{
  string Message { get; set; }
}
