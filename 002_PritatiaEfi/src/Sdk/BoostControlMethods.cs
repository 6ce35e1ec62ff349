/*
 * Boost control methods, with manifold as 0.
 */
namespace Pritatia.Efi.Sdk;

public enum BoostControlMethods
{
  CONTROL_MODE_MANIFOLD,
  CONTROL_MODE_DOME,
  CONTROL_MODE_OPEN_LOOP,
}
