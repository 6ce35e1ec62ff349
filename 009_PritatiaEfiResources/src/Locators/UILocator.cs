namespace Pritatia.Efi.Resources.Locators
{
    using System;

    using Pritatia.Efi.Logging;
    using Pritatia.Efi.Sdk;

    internal class UILocator
        : BaseLocator
        , IUxResourceLocator
    {

        #region IUxResourceLocator Implementation
        public IPritatiaResource ContentForNavigation(string path, Products product, Version fwVersion)
        {
            // The relative path computed here is not used; the result is always built from an
            // empty path.
            string productTypePath = GetProductTypePath(ResourceType.Ux, product);

            // An empty path always falls back to the safe uri.
            return new FileResource(NewSafeUri(""), true);
        }

        public IPritatiaResource ContentForNavigation(string path, Products product)
        {
            throw new System.SystemException("TODO");
        }
        #endregion
    }
}
