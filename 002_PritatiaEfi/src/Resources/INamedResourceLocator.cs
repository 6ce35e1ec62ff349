/*
 * Locates resources by name, by name under a parent id, or by hash. In every overload the type
 * hint defaults to Calibration and the product defaults to Invalid, so callers that omit them get
 * those values.
 */
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Resources;

public interface INamedResourceLocator
{
  IPritatiaResource Locate(
    string resourceName,
    PritatiaUUID parentId,
    ResourceType typeHint = ResourceType.Calibration,
    Products product = Products.Invalid);

  IPritatiaResource Locate(
    string resourceName,
    ResourceType typeHint = ResourceType.Calibration,
    Products product = Products.Invalid);

  IPritatiaResource Locate(
    byte[] hash,
    ResourceType typeHint = ResourceType.Calibration,
    Products product = Products.Invalid);
}
