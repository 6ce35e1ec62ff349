/*
 * Lists the status values a controller calibration can hold, starting from Default.
 */
namespace Pritatia.Efi
{
    public enum ControllerCalibrationStatus
    {
        Default,
		Processing,
        UnknownCalibration,
        Equivalent,
        Different
    }
}
