/*
 * Database disposition; Installed is 0 and the default.
 */
namespace Pritatia.Efi.Resources;

public enum DatabaseDisposition
{
  Installed,
  Deployed,
}
