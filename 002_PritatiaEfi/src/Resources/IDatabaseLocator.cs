/*
 * Locates a database by name and either a version range or a disposition.
 */
using System;

namespace Pritatia.Efi.Resources;

public interface IDatabaseLocator
{
  IPritatiaResource Locate(string databaseName, Version from, Version to);

  /// <summary>
  /// The disposition defaults to Installed.
  /// </summary>
  IPritatiaResource Locate(string databaseName, DatabaseDisposition disposition = DatabaseDisposition.Installed);
}
