/*
 * Serves UI content as file resources by joining a navigation path onto the product's ux folder
 * inside the modules root, using the path helpers inherited from BaseLocator to map the product.
 */
namespace Pritatia.Efi.Resources.Locators
{
    using System;
    using System.IO;

    using Pritatia.Efi.Logging;
    using Pritatia.Efi.Sdk;

    internal class UILocator
        : BaseLocator
        , IUxResourceLocator
    {

        #region IUxResourceLocator Implementation
        public IPritatiaResource ContentForNavigation(string path, Products product, Version fwVersion)
        {
            // The requested path is taken inside the product's ux folder in the modules root.
            string productTypePath = GetProductTypePath(ResourceType.Ux, product);

            // NewSafeUri falls back to the shared safe uri when the joined path is not absolute.
            return new FileResource(NewSafeUri(Path.Combine(LocatorProvider.Instance.PritatiaModulesRootPath, productTypePath, path)), true);
        }

        public IPritatiaResource ContentForNavigation(string path, Products product)
        {
            throw new System.SystemException("TODO");
        }
        #endregion
    }
}
