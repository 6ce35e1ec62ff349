/*
 * Per-parameter customizations of type T, which can be cleared for all parameters or for one.
 */
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Resources;

public interface IPritatiaProperties<T>
{
  T GetCustomizations(Parameters paramId);

  void ClearCustomizations();

  void ClearCustomizations(Parameters paramId);
}
