/*
 * Log levels; Off is 0, Trace is 6 after Fatal, and Info aliases Information.
 */
namespace Pritatia.Efi.Logging;

public enum PritatiaLogLevels
{
  Off,
  Debug,
  Information,
  Warning,
  Error,
  Fatal,
  Trace,
  Info = Information,
}
