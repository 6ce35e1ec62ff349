/*
 * Boost operating modes, with time as 0.
 */
namespace Pritatia.Efi.Sdk;

public enum BoostOperatingModes
{
  BOOST_OPERATE_TIME,
  BOOST_OPERATE_GEAR,
  BOOST_OPERATE_RPM,
  BOOST_OPERATE_SPEED,
  BOOST_OPERATE_MANUAL,
}
