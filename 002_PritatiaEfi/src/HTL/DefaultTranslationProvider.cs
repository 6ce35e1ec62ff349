/*
 * Finds translation tables through the versioned resource locator and keeps the most recently
 * loaded one in a single cache slot. Locate enters a monitor on the shared lock object and returns
 * the cached table when its product and major version match. Otherwise it asks the locator for the
 * HTT resource, reads the first object with a PritatiaObjectReader and stores the result in the
 * cache. Each return path and each thrown exception exits the monitor explicitly.
 * ResolveTranslationTableVersion only logs a warning and turns the supposed version into a
 * major-only Version.
 */
using System;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Resources;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.HTL
{
    /// <summary>
    /// A TranslationProvider that uses the ResourceLocator to locate the HTLs.
    /// 
    /// This is the default implementation in lieu of using a ProductDatabase.
    /// </summary>
    public class DefaultTranslationProvider : ITranslationProvider
    {
        protected IPritatiaLogger _logger;
        protected IVersionedResourceLocator _resourceLocator;
        /// <summary>
        /// Guards ForNowSingleCached and the whole lookup, so concurrent Locate calls run one at a
        /// time.
        /// </summary>
        protected object _lock;

        public DefaultTranslationProvider(IVersionedResourceLocator resLocator, IPritatiaLogger logger)
        {
            _logger = logger;
            _resourceLocator = resLocator;
            _lock = new object();
        }

        public virtual Version ResolveTranslationTableVersion(Products product, FirmwareVersion fwVersion, ushort supposedVersion = 0)
        {
            _logger.Warning("SHOULD use product database to resolve appropriate translation table.");
            return new Version(supposedVersion, 0, 0, 0);
        }

        /// <summary>
        /// Holds one table only, so a lookup for a different product or version replaces the entry.
        /// </summary>
        protected TranslationTable ForNowSingleCached { get; set; }

        /// <summary>
        /// The caller must already hold _lock. If action throws, the monitor is exited before the
        /// exception is rethrown; on success the lock stays held for the rest of Locate.
        /// </summary>
        private T ReleaseLockOnError<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch
            {
                System.Threading.Monitor.Exit(_lock);
                throw;
            }
        }

        public TranslationTable Locate(Products product, Version httVersion, bool throwExceptionIfNotFound = false)
        {
            PritatiaSystemObject res = null;
            System.Threading.Monitor.Enter(_lock);

            if(ForNowSingleCached != null)
            {
                // Only the major part of httVersion is compared, so versions 3.1 and 3.0 both hit
                // a cached table whose TableVersion is 3.
                if(ForNowSingleCached.Product == product && ForNowSingleCached.TableVersion == httVersion.Major)
                {
                    // Return cached version
                    var cached = ForNowSingleCached;
                    System.Threading.Monitor.Exit(_lock);
                    return cached;
                }
            }
            var resource = ReleaseLockOnError(() => _resourceLocator.Locate(ResourceType.Htt, product, httVersion));
            if(resource.Available)
            {
                using (var str = ReleaseLockOnError(() => resource.Open()))
                {
                    try
                    {
                        var reader = new Pritatia.Efi.IO.PritatiaObjectReader(str, PlatformTarget.Host);
                        // Only the first object in the resource is read; anything after it is
                        // ignored.
                        res = reader.ReadNext();
                        reader.Close();
                        str.Close();
                    }
                    catch(Exception e)
                    {
                        // Read failures are logged rather than thrown, so res stays null and null
                        // is returned.
                        _logger.Error($"Looking for HTT:{product}:{httVersion} - {e.Message}");
                    }
                    // A failed read or an object that is not a TranslationTable sets the cache to
                    // null, so the next call tries the locator again.
                    ForNowSingleCached = res as TranslationTable;
                }

                
            }
            else
            {
                // When the flag is false, a missing resource returns null and leaves the cache
                // unchanged.
                if (throwExceptionIfNotFound)
                {
                    System.Threading.Monitor.Exit(_lock);
                    throw new PritatiaTranslationTableNotFound(product, httVersion, $"Couldn't locate translation table {product} {httVersion}");
                }
            }
            System.Threading.Monitor.Exit(_lock);
            return res as TranslationTable;
        }
    }
}
