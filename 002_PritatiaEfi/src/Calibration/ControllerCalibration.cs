/*
 * Pairs a calibration revision with the controller instance it belongs to; both are set once in
 * the constructor and are read-only afterwards.
 */
using Pritatia.Efi.Hardware;

namespace Pritatia.Efi.Calibration
{
    /// <summary>
    /// One controller's calibration revision within a master calibration.
    /// </summary>
    public class ControllerCalibration
    {
        public ControllerCalibration(CalibrationRevision calibrationRevision, UserProductInstance controller)
        {
            CalibrationRevision = calibrationRevision;
            Controller = controller;
        }

        public CalibrationRevision CalibrationRevision { get; }

        public UserProductInstance Controller { get; }
    }
}
