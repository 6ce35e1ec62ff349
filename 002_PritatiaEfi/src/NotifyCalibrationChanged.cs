/*
 * Two event contracts: one for changes to a whole calibration by id, one for single parameter
 * changes.
 */
using Pritatia.Efi;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi
{
    public interface INotifyCalibrationChanged
    {
        event CalibrationChangedHandler CalibrationChanged;
    }

    public interface INotifyParameterChanged
    {
        event ParameterChangedHandler ParameterChanged;
    }
}
