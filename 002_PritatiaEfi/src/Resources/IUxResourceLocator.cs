/*
 * Finds UX content by navigation path and product, with or without a version.
 */
using Pritatia.Efi.Sdk;
using System;

namespace Pritatia.Efi.Resources;

public interface IUxResourceLocator
{
  IPritatiaResource ContentForNavigation(string path, Products product, Version vVersion);

  IPritatiaResource ContentForNavigation(string path, Products product);
}
