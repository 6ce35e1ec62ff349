/*
 * Handler for a calibration change, receiving the calibration id and change details.
 */
namespace Pritatia.Efi
{
    public delegate void CalibrationChangedHandler(PritatiaUUID calId, BaseParameterChangedArguments pca);
}
