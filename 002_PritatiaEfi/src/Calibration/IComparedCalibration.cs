/*
 * One calibration in a comparison, addressed by index: 0 is the base and 1 the working
 * calibration, with values read per parameter, per table cell or as raw bytes.
 */
using System.Diagnostics.CodeAnalysis;
using Pritatia.Efi.HTL;
using Pritatia.Efi.Hardware;
using Pritatia.Efi.IO;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Resources;
using Pritatia.Efi.Sdk;
using Pritatia.Efi.Database;

namespace Pritatia.Efi.Calibration;

public interface IComparedCalibration
{
    public const int BaseIndex = 0;
    public const int WorkingIndex = 1;
    CalibrationRevision MasterRevision { get; }
    int Index { get; }
    object GetParameterValue(Sdk.Parameters parameter);
    object GetTableValue(Sdk.Parameters parameter, int row, int col);
    byte[] GetParameterBuffer(Sdk.Parameters parameter);
    /// <summary>
    /// Any index other than 0 or 1 makes both this and IsBaseCal false.
    /// </summary>
    public bool IsWorkingCal => Index == WorkingIndex;
    public bool IsBaseCal => Index == BaseIndex;
}
