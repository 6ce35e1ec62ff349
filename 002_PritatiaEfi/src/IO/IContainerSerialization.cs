/*
 * Serializer for container type T. Both Import overloads take the next system object and a reader,
 * and return a system object. One overload also hands back the new T. Export writes a T.
 */
using Pritatia.Efi.Objects;

namespace Pritatia.Efi.IO;

public interface IContainerSerialization<T>
{
  PritatiaSystemObject Import(PritatiaSystemObject next, PritatiaObjectReader reader);

  PritatiaSystemObject Import(
    PritatiaSystemObject next,
    PritatiaObjectReader reader,
    out T newInstance);

  void Export(T obj, PritatiaObjectWriter writer);
}
