/*
 * Contract for comparing a calibration against a base or another revision. It exposes the current
 * view mode, type and revision, and lists comparable calibrations. UpdateComparison changes all
 * three settings in one call and reports success as a bool.
 */
using System.Collections.Generic;

namespace Pritatia.Efi.Calibration;

public interface ICalibrationComparison
{
  IComparedCalibration BaseComparison { get; }

  IComparedCalibration GetComparison();

  IComparedCalibration GetComparison(CalibrationRevision id);

  IEnumerable<IComparedCalibration> Comparables { get; }

  ComparisonViewMode ComparisonViewMode { get; }

  ComparisonType ComparisonType { get; }

  CalibrationRevision ComparisonCalRevision { get; }

  /// <summary>
  /// The revision is optional and defaults to null.
  /// </summary>
  bool UpdateComparison(ComparisonViewMode comparisonViewMode, ComparisonType comparisonType, CalibrationRevision calibrationIdentifier = null);
}
