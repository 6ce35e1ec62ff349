/*
 * Flags: Locked is 1 and Protected is 2, so a path with both has value 3.
 */
using System;

namespace Pritatia.Efi.Resources;

[Flags]
public enum PritatiaPathFlags : uint
{
  None = 0,
  Locked = 1,
  Protected = 2,
}
