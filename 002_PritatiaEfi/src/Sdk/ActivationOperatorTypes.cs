/*
 * Sensor activation, triggered either above or below a threshold.
 */
namespace Pritatia.Efi.Sdk;

public enum ActivationOperatorTypes
{
  SENSOR_INPUT_ACTIVATE_ABOVE,
  SENSOR_INPUT_ACTIVATE_BELOW,
}
