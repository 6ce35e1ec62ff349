/*
 * Brand ids numbered 1 to 5, so 0 names no brand.
 */
namespace Pritatia.Efi.Sdk;

public enum Brands
{
  BRAND_PRITATIA_EFI_HP = 1,
  BRAND_DOMINATOR = 2,
  BRAND_AVENGER = 3,
  BRAND_SNIPER = 4,
  BRAND_TERMINATOR = 5,
}
