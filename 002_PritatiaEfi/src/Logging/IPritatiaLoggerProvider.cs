/*
 * Disposable factory for loggers, optionally scoped by a context string.
 */
using System;

namespace Pritatia.Efi.Logging;

public interface IPritatiaLoggerProvider : IDisposable
{
  IPritatiaLogger GetLogger(string ctx = null);
}
