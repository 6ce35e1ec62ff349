/*
 * Ushort flags; BootMode is bit 0, so None means no bits set.
 */
using System;

namespace Pritatia.Efi.Objects;

[Flags]
public enum ModuleInfoFlags : ushort
{
  None = 0,
  BootMode = 1,
}
