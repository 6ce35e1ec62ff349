namespace Pritatia.Efi.Calibration;

/// <summary>
/// Members carry implicit values 0 to 6, so reordering them changes any persisted value.
/// </summary>
public enum ComparisonViewMode
{
  ViewActual,
  ViewCompare,
  ViewDelta,
  ViewPercent,
  SideBySideCompareLeft,
  SideBySideCompareRight,
  SideBySideTotalDelta,
  None = ViewActual,
}
