using Pritatia.Efi.Hardware;
using Pritatia.Efi.IO;
using Pritatia.Efi.Resources;
using System.Collections.Generic;

namespace Pritatia.Efi.Calibration;

/// <summary>
/// Attributes for a new calibration, including the name, path and flags from IPritatiaPath.
/// </summary>
public interface INewCalibrationAttributeProvider : IPritatiaPath
{
  PritatiaUUID Parent { get; }

  string Description { get; set; }

  PritatiaUUID TunerId { get; set; }

  PritatiaUUID OwnerId { get; set; }

  IEnumerable<UserProductInstance> GetControllers();

  /// <summary>
  /// Base revision is chosen per controller instance.
  /// </summary>
  CalibrationRevision GetBaseCalibration(UserProductInstance hw);

  ParameterStreamReader GetCustomizations();
}
