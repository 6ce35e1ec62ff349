/*
 * Logger with an adjustable level, a generic Log method and one shortcut per severity.
 */
namespace Pritatia.Efi.Logging;

public interface IPritatiaLogger
{
  PritatiaLogLevels Level { get; set; }

  /// <summary>
  /// Takes the level explicitly; the shortcuts below fix it per call.
  /// </summary>
  void Log(PritatiaLogLevels level, string message);

  void Debug(string message);

  void Info(string message);

  void Warning(string message);

  void Error(string message);

  void Fatal(string message);
}
