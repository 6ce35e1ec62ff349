/*
 * Resolves a calibration instance either from a revision or from a parameter.
 */
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Calibration;

public interface ICalibrationProvider
{
  CalibrationInstance GetCalibration(CalibrationRevision rev);

  CalibrationInstance GetCalibration(Parameters parameter);
}
