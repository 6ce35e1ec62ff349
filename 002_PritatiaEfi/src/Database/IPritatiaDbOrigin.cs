/*
 * Flag marking a database record as the default one.
 */
namespace Pritatia.Efi.Database;

public interface IPritatiaDbOrigin
{
  bool IsDefault { get; set; }
}
