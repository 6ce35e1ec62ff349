/*
 * Describes one parameter: its id, group, location, core type, row and column counts, and flags.
 */
using Pritatia.Efi.Sdk;

#nullable disable
namespace Pritatia.Efi.HTL;

public interface ITranslation
{
  uint Id { get; }

  Parameters Parameter { get; }

  ParameterGroups Group { get; set; }

  uint Location { get; set; }

  CoreTypes Type { get; }

  int Rows { get; }

  int Columns { get; }

  Sdk.ParameterFlags Flags { get; }
}
