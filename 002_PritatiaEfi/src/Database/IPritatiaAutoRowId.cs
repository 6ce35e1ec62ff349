/*
 * Row id is nullable long, so null marks a row without an id.
 */
namespace Pritatia.Efi.Database;

public interface IPritatiaAutoRowId
{
  long? Id { get; set; }
}
