/*
 * Places a channel in a monitor packet by offset and bit position, with id and type.
 */
using Pritatia.Efi.Sdk;

#nullable disable
namespace Pritatia.Efi.HTL;

public interface IMonitorTranslation
{
  uint Id { get; }

  Sdk.Channels Channel { get; }

  ushort PacketOffset { get; set; }

  CoreTypes Type { get; }

  byte BitPosition { get; set; }
}
