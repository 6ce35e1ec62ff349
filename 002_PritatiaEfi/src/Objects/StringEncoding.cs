/*
 * Byte-sized string encoding; Invalid is 0, so only UTF8 is valid.
 */
namespace Pritatia.Efi.Objects;

public enum StringEncoding : byte
{
  Invalid,
  UTF8,
}
