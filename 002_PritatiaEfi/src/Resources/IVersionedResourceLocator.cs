/*
 * Locates a resource by type, product and version, and lists available versions.
 */
using Pritatia.Efi.Sdk;
using System;

namespace Pritatia.Efi.Resources;

public interface IVersionedResourceLocator
{
  IPritatiaResource Locate(ResourceType type, Products product, Version version);

  Version[] Available(ResourceType type, Products product);
}
