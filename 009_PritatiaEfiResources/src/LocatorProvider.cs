/*
 * A process-wide singleton that builds each resource locator on its first request and returns that
 * same instance afterwards. The private constructor fixes the data and modules root paths once and
 * sets a default logger that callers may replace. One lock guards both the singleton's creation
 * and the locator cache. Asking for an interface not known to NewLocator throws, and nothing is
 * cached for it.
 */
using Pritatia.Efi.Logging;
using Pritatia.Efi.Resources.Locators;

namespace Pritatia.Efi.Resources
{
    /// <summary>
    /// Hands out the resource locators and the root folders they work under: the data root is
    /// the user's .pritatia folder, modules live in its modules folder.
    /// </summary>
    public class LocatorProvider
    {
        /// <summary>
        /// Internal rather than private, so code in this assembly can read or replace the instance.
        /// </summary>
        internal static LocatorProvider _singleton;
        /// <summary>
        /// Shared by Instance and GetLocator, so creating the singleton and filling the cache never
        /// overlap.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Keyed by the requested type, not by the created class. The three interfaces served by
        /// BaseLocator each get their own instance.
        /// </summary>
        private readonly Dictionary<Type, object> _locators = new Dictionary<Type, object>();

        public static LocatorProvider Instance
        {
            get
            {
                lock (_lock)
                {
                    // The null-coalescing assignment inside the lock means concurrent first calls
                    // still create only one provider.
                    return _singleton ??= new LocatorProvider();
                }
            }
        }

        private LocatorProvider()
        {
            // Resolves to a .pritatia folder inside the current user's profile folder.
            PritatiaDataRootPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".pritatia");
            PritatiaModulesRootPath = System.IO.Path.Combine(PritatiaDataRootPath, "modules");
            Logger = DebugLogger.SafeLogger(null);
        }

        public string PritatiaDataRootPath { get; }

        public string PritatiaModulesRootPath { get; }

        /// <summary>
        /// Folder under the calibration root holding calibrations stored by hash.
        /// </summary>
        public string CalibrationArchivePath { get; } = "archive";

        /// <summary>
        /// Public setter, so the application can swap in its own logger after startup.
        /// </summary>
        public IPritatiaLogger Logger { get; set; }

        public T GetLocator<T>() where T : class
        {
            lock (_lock)
            {
                if (!_locators.TryGetValue(typeof(T), out object locator))
                {
                    // The locator is built on first request only. If NewLocator throws, the cache
                    // stays unchanged.
                    locator = NewLocator(typeof(T));
                    _locators[typeof(T)] = locator;
                }

                return (T)locator;
            }
        }

        private static object NewLocator(Type t)
        {
            if (t == typeof(ICalibrationLocator)) return new CalibrationLocator();
            if (t == typeof(IDatabaseLocator)) return new DatabaseLocator();
            if (t == typeof(IDatalogLocator)) return new DatalogLocator();
            if (t == typeof(IKeyLocator)) return new KeyLocator();
            if (t == typeof(IUxResourceLocator)) return new UILocator();
            if (t == typeof(IVersionedResourceLocator) || t == typeof(INamedResourceLocator) || t == typeof(IFirmwareVersionedResourceLocator)) return new BaseLocator();
            throw new PritatiaResourceException("No locator for " + t.Name);
        }
    }
}
