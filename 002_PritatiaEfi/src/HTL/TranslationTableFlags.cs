/*
 * Flags enum with only None defined so far.
 */
using System;

namespace Pritatia.Efi.HTL;

[Flags]
public enum TranslationTableFlags : uint
{
  None = 0,
}
