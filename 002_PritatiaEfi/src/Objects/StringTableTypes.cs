/*
 * Byte-sized table types, where UserDefined is 255. PritatiaInvalid and PritatiaComments alias
 * Invalid and ParameterAnnotations.
 */
namespace Pritatia.Efi.Objects;

public enum StringTableTypes : byte
{
  Invalid = 0,
  PritatiaStrings = 1,
  ParameterAnnotations = 2,
  UserDefined = 255, // 0xFF
  PritatiaInvalid = Invalid,
  PritatiaComments = ParameterAnnotations,
}
