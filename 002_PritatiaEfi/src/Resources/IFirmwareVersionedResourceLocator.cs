/*
 * Locates firmware resources by product and version, and lists the versions available.
 */
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Resources;

public interface IFirmwareVersionedResourceLocator
{
  IPritatiaResource Locate(Products product, FirmwareVersion version);

  FirmwareVersion[] Available(Products product);
}
