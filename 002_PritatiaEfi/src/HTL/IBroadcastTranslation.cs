/*
 * Places a channel in a broadcast by index and frame offset, with its core type.
 */
using Pritatia.Efi.Sdk;

#nullable disable
namespace Pritatia.Efi.HTL;

public interface IBroadcastTranslation
{
  Sdk.Channels Channel { get; }

  ushort BroadcastIndex { get; set; }

  byte FrameOffset { get; set; }

  CoreTypes Type { get; }
}
