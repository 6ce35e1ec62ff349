/*
 * Supplies a stream for each parameter group.
 */
using Pritatia.Efi.Sdk;
using System.IO;

namespace Pritatia.Efi.IO;

public interface ICalibrationStreamProvider
{
  Stream GetStream(ParameterGroups group);
}
