/*
 * Enumeration row: a long id with a description.
 */
namespace Pritatia.Efi.Database;

public interface IEnumerationValue
{
  long Id { get; set; }

  string Description { get; set; }
}
