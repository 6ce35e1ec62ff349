/*
 * System object with a type id that reads from and writes to streams.
 */
using System.IO;

namespace Pritatia.Efi.Objects;

public interface IPritatiaSystemObject
{
  SystemObjectId Type { get; }

  void Deserialize(Stream input);

  void Serialize(Stream output);
}
