/*
 * Resource kinds with short aliases; Unknown equals Invalid, which is 0.
 */
namespace Pritatia.Efi.Resources;

public enum ResourceType
{
  Invalid,
  GenericFile,
  Htt,
  Calibration,
  Database,
  Datalog,
  Firmware,
  Config,
  Ux,
  Unknown = Invalid,
  Icf = Calibration,
  Htl = Htt,
  Db = Database,
  Hdl = Datalog,
}
