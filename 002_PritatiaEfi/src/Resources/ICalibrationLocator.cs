/*
 * Locates calibration resources by id and optional group, or by hashed bytes or string.
 */
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Resources;

public interface ICalibrationLocator
{
  /// <summary>
  /// The group defaults to ParameterGroups.Invalid when omitted.
  /// </summary>
  IPritatiaResource Locate(PritatiaUUID calId, ParameterGroups group = ParameterGroups.Invalid);

  IPritatiaResource Locate(byte[] hashedIcf);

  IPritatiaResource Locate(string hashedIcfString);
}
