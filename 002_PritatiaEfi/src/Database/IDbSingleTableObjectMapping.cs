/*
 * Mapping of an object to exactly one database table name.
 */
namespace Pritatia.Efi.Database;

public interface IDbSingleTableObjectMapping
{
  string Table { get; }
}
