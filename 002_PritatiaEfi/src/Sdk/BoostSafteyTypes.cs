/*
 * Boost safety actions, with ignore as 0 and the default.
 */
namespace Pritatia.Efi.Sdk;

public enum BoostSafteyTypes
{
  BOOST_SAFETY_IGNORE,
  BOOST_SAFETY_REVERT,
  BOOST_SAFETY_CUT_IGNITION,
}
