/*
 * Locates a datalog by id, optionally together with an owner id.
 */
namespace Pritatia.Efi.Resources;

public interface IDatalogLocator
{
  IPritatiaResource Locate(PritatiaUUID id);

  IPritatiaResource Locate(PritatiaUUID id, PritatiaUUID owner);
}
