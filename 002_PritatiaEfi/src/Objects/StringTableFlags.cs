/*
 * Uint flags for string tables, with a single flag at value 1.
 */
namespace Pritatia.Efi.Objects;

public enum StringTableFlags : uint
{
  None = 0,
  AttibuteContext = 1,
}
