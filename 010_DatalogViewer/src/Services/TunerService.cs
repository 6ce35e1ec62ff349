/*
 * Builds the display name and tooltip for the unit a log came from. A null source gives fixed
 * Unknown text. Otherwise the name stored in the user database under the source Id is used,
 * falling back to the product name when none is stored, it is empty, or the lookup throws.
 */
using DatalogViewer.Models;
using Pritatia.Efi.Database;
using Pritatia.Efi.Hardware;
using Pritatia.Efi.Datalog;
using Prism.Ioc;
using System;

namespace DatalogViewer.Services
{
    /// <summary>
    /// Names the unit a log came from: the user's name for that product instance, else the product.
    /// </summary>
    public class TunerService
    {
        private readonly IContainerExtension _container;

        public TunerService(IContainerExtension container)
        {
            _container = container;
        }

        public ProductInstance ProductLookup(LogSourceIdentifier source)
        {
            if (source == null)
            {
                return new ProductInstance { Name = "Unknown", Tooltip = "Unknown source" };
            }
            string name = null;
            try
            {
                // The database is resolved from the container on every call.
                var instance = _container.Resolve<PritatiaUserDb>().Deserialize<UserProductInstance>(source.Id);
                name = instance?.Name;
            }
            catch (Exception)
            {
                // no stored instance
            }
            return new ProductInstance
            {
                Name = string.IsNullOrEmpty(name) ? source.Product.ToString() : name,
                Tooltip = $"{source.Product} serial {source.Serial}"
            };
        }
    }
}
