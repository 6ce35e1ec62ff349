/*
 * Arbitration features, with one member whose value is 1.
 */
namespace Pritatia.Efi.Sdk;

public enum ArbitrationFeatures
{
  ProductTreeViewOrder = 1,
}
