namespace Pritatia.Efi.Resources.Locators
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Pritatia.Efi;
    using Pritatia.Efi.Logging;
    using Pritatia.Efi.Sdk;

    internal class BaseLocator : IVersionedResourceLocator, INamedResourceLocator, IFirmwareVersionedResourceLocator
    {
        internal BaseLocator()
        {

        }

        /// <summary>
        /// Get all available versions of a resource type for a given product
        /// </summary>
        /// <param name="type">The type of resource</param>
        /// <param name="product">The product it applies to</param>
        /// <returns>An array of versions</returns>
        public Version[] Available(ResourceType type, Products product)
        {
            // Firmware versions are listed by the firmware overload of Available, which returns
            // FirmwareVersion values instead of Version.
            if (type == ResourceType.Firmware)
            {
                throw new Exception("Use Firmware Locator");
            }
            
            List<Version> versions = new List<Version>();
            // For example type Htl with product P gives the relative path "P/htl"; Db and Hdl
            // leave the file part empty, giving just the product folder.
            string productTypeRelativePath = GetProductTypePath(type, product);

            //get from current directory./modules -> 
            string modulePath = Path.Combine(Directory.GetCurrentDirectory(), "modules", productTypeRelativePath);
            // The bundled modules folder is searched before the user modules root; both results
            // are appended, so the same version found in both appears twice.
            GetVersions(modulePath, ref versions);

            //check for pritatia path
            string pritatiaPath = Path.Combine(LocatorProvider.Instance.PritatiaModulesRootPath, productTypeRelativePath);
            GetVersions(pritatiaPath, ref versions);

            return versions.ToArray();
        }

        /// <summary>
        /// Retrieve all versions for named resource in provided directory
        /// </summary>
        /// <param name="path">Path to resource</param>
        /// <param name="versions">Versions to add</param>
        public void GetVersions(string path, ref List<Version> versions)
        {
            if (Directory.Exists(path))
            {
                // Only top-level files whose names contain at least two dots are parsed as
                // versions; every such file must parse, or FromPath decides what happens.
                foreach (var item in Directory.GetFiles(path, "*.*.*", SearchOption.TopDirectoryOnly))
                {
                    var sysVer = FirmwareVersion.FromPath(item).ToSystemVersion();
                    versions.Add(sysVer);
                }
            }
        }

        /// <summary>
        /// Retrieve a relative directory path for a given product and type
        /// </summary>
        /// <param name="type">The type of resource</param>
        /// <param name="product">The product it applies to</param>
        /// <returns>The relative path</returns>
        protected string GetProductTypePath(ResourceType type, Products product)
        {
            string file = "";

            switch (type)
            {
                case ResourceType.Htl:
                    file = "htl";
                    break;
                case ResourceType.Icf:
                    file = "icf";
                    break;
                case ResourceType.Firmware:
                    file = "fw";
                    break;
                case ResourceType.Config:
                    file = "config";
                    break;
                case ResourceType.Ux:
                    file = "ux";
                    break;
                case ResourceType.Db:
                case ResourceType.Hdl:
                default:
                    break;
            }

            // The product is normalized here, so variants of a product share one folder; the Icf
            // branch of Locate uses the raw product name instead.
            return Path.Combine( Utility.NormalizeProduct(product).ToString(), file);
        }

        /// <summary>
        /// Retrieve the best matching resource in the directory.  Looks for Major.Minor matches with larger/more preferable nonce.
        /// </summary>
        /// <param name="rootPath">The path to search</param>
        /// <param name="fwVersion">The desired firmware version compatible version</param>
        /// <returns>A path to a file, if available, and string.empty if not</returns>
        internal string FindCompatibleLocaleIn( string rootPath , Version fwVersion)
        {
            string path = string.Empty;

            //does the root exist?
            if (Directory.Exists(rootPath))
            {
                //get version-compatible files from the root
                var files = Directory.GetFiles(rootPath, $"*.{fwVersion.Major}.{fwVersion.Minor}.*", SearchOption.TopDirectoryOnly);
                //find the best match
                Version tmpV = new Version();
                foreach (string file in files)
                {
                    //use system version constructor for better comparison
                    Version newV = FirmwareVersion.FromPath(file).ToSystemVersion();
                    if (FirmwareVersion.Compatible(newV, fwVersion) && newV > tmpV)
                    {
                        tmpV = newV;
                        path = file;
                    }
                }
            }

            // The result is an empty string when the folder is missing or nothing compatible is
            // found.
            return path;
        }

        private IPritatiaResource FindCalibration(string root, string hash, bool readOnly)
        {
            try
            {
                // Any failure building the resource is logged and turned into the null resource,
                // so callers test Available instead of catching.
                return new CalibrationResource(new Uri(Path.Combine(root, hash)), readOnly);
            }
            catch (Exception e)
            {
                LocatorProvider.Instance.Logger.Error($"Finding resource {hash} @ [{root}]: {e.Message}");
            }

            return PritatiaResource.NullResource;
        }

        //creates an absolute uri from the path, falling back to the safe uri
        protected Uri NewSafeUri(string path)
        {
            Uri retVal;
            // Relative or empty paths, such as an empty search result, map to the shared safe uri
            // instead of throwing.
            if (!Uri.TryCreate(path, UriKind.Absolute, out retVal))
            {
                retVal = PritatiaResource.SafeUri;
            }

            return retVal;
        }

        #region ResourceModuleBase Locators
        public IPritatiaResource Locate(
            string resourceName,
            PritatiaUUID parentId,
            ResourceType typeHint = ResourceType.Icf,
            Products product = Products.Unknown)
        {
            IPritatiaResource retVal = PritatiaResource.NullResource;

            //resource locators are anything pasable by uris
            if (typeHint == ResourceType.Icf)
            {

                if (product != Products.Unknown)
                {
                    string relRoot = Path.Combine(product.ToString(), "icf");
                    /*
                     look here first: app/modules/product/icf/resourceName 
                     *      if this is present, use a readonly version because 
                     *      it is bundled with the container
                     * 
                     * then look here: PritatiaModules/product/icf/resourceName
                     *      this path allows different versions
                     *      delivered for a product
                     *      
                     * without a product: PritatiaData/icf/parentId/resourceName
                     *      this is the "old" way, maintained for backwards compatibility
                    */
                    String currDirPath = Path.Combine(Directory.GetCurrentDirectory(), "modules", relRoot);

                    //readonly if this matches
                    retVal = FindCalibration(currDirPath, resourceName, true);
                    // The user modules root is searched only when no bundled calibration exists,
                    // so the bundled copy always takes precedence.
                    if (!retVal.Available)
                    {
                        retVal = FindCalibration(Path.Combine(LocatorProvider.Instance.PritatiaModulesRootPath, relRoot), resourceName, true);
                    }
                }
                else
                {
                    // Without a product the data root is used, and an empty parent id places the
                    // file directly under "icf".
                    retVal = FindCalibration(Path.Combine(LocatorProvider.Instance.PritatiaDataRootPath, "icf", parentId == PritatiaUUID.Empty ? "" : parentId.ToString()), resourceName, false);
                }
            }
            else if (typeHint == ResourceType.Db)
            {
                throw new Exception("Working to remove these to more concrete locator instances");
            }
            else if (typeHint == ResourceType.Config)
            {
                //currently we force a product hint to indicate local or holleydata
                //the actual reason being that touching the root for pritatia config is not good
                string pritatiaD = GetProductTypePath(typeHint, product);
                // The bundled default config seeds the per-user copy when the user has none yet.
                Uri fileCurrPath = new Uri(Path.Combine(Directory.GetCurrentDirectory(), "modules", pritatiaD, resourceName));

                string relRoot = Path.Combine("config", product.ToString(), parentId == PritatiaUUID.Empty ? "" : parentId.ToString());
                Uri filePath = new Uri(Path.Combine(LocatorProvider.Instance.PritatiaDataRootPath, relRoot, resourceName));

                if (!File.Exists(filePath.LocalPath))
                {
                    //copy it on over just to make this easier
                    LocatorProvider.Instance.Logger.Info($"No existing cfg, try initializing:{fileCurrPath.LocalPath}->{filePath.LocalPath}");
                    if (File.Exists(fileCurrPath.LocalPath))
                    {
                        // The copy happens only when the user file is missing and a bundled one
                        // exists; the target folder is created first if it is missing.
                        Directory.CreateDirectory(Path.GetDirectoryName(filePath.LocalPath));
                        File.Copy(fileCurrPath.LocalPath, filePath.LocalPath);
                    }
                }
                //just assume that if this is not named as a readonly that it is user-config
                retVal = new FileResource(filePath);
            }

            return retVal;
        }

        public IPritatiaResource Locate(
            string resourceName,
            ResourceType typeHint = ResourceType.Icf,
            Products product = Products.Unknown)
        {
            return Locate(resourceName, PritatiaUUID.Empty, typeHint, product);
        }

        public IPritatiaResource Locate(
            byte[] hash,
            ResourceType typeHint = ResourceType.Icf,
            Products product = Products.Unknown)
        {
            // The hash must be exactly 20 bytes; any other length is rejected before a name is
            // built from it.
            if (hash.Length != 20)
            {
                throw new PritatiaResourceException("Invalid hash size:" + hash.Length);
            }

            return Locate(PritatiaHash.ToString(hash), typeHint, product);
        }

        /// <summary>
        /// Get a resource with a given type, product, and version... useful for getting firmware that is compatible with some calibration
        /// </summary>
        /// <param name="type">The type of resource</param>
        /// <param name="product">The product it applies to</param>
        /// <param name="fwVersion">The firmware version desired</param>
        /// <returns>A <see cref="IPritatiaResource"/></returns>
        public IPritatiaResource Locate(ResourceType type, Products product, Version fwVersion)
        {
            //you shouldn't use this to find icf because you need a parent version id too...
            //use the other one that takes parentid to look in a more specific parent-id generated directory
            if(type == ResourceType.Icf)
            {

                Logging.DebugLogger.SafeLogger(null).Error("IS this used for thsi? use calibration locator dude!");
                throw new Exception("IS this used for thsi? use calibration locator dude!");
            }

            //type+product relative root
            string relRoot = GetProductTypePath(type, product);

            //get a path to a compatible version in the current directory    
            string bestFound = FindCompatibleLocaleIn(Path.Combine(Directory.GetCurrentDirectory(), "modules", relRoot), fwVersion);

            //get a path to a compatible version in pritatiaPath
            string pritatiaFound = FindCompatibleLocaleIn(Path.Combine(LocatorProvider.Instance.PritatiaModulesRootPath, relRoot), fwVersion);

            //now select the "best" 
            FirmwareVersion compVer, pritatiaVer;
            // An empty path from an unsuccessful search still goes through FromPath, so the
            // comparison also covers the case where nothing was found in one or both roots.
            compVer = FirmwareVersion.FromPath(bestFound);
            pritatiaVer = FirmwareVersion.FromPath(pritatiaFound);
            // On equal versions the user modules root wins, because only a strictly greater
            // bundled version is chosen.
            if (compVer > pritatiaVer)
            {
                return new FileResource(NewSafeUri(bestFound), true);

            }
            else
            {
                return new FileResource(NewSafeUri(pritatiaFound), true);
            }

        }
        #endregion

        #region FirmwareVersionLocator

        public IPritatiaResource Locate(Products product, FirmwareVersion version)
        {
            return Locate(ResourceType.Firmware, product, version.ToSystemVersion());
        }

        /// <summary>
        /// Get all available versions of a resource type for a given product
        /// </summary>
        /// <param name="product">The product it applies to</param>
        /// <returns>An array of versions</returns>
        public FirmwareVersion[] Available(Products product)
        {
            List<FirmwareVersion> versions = new List<FirmwareVersion>();
            string productTypeRelativePath = GetProductTypePath(ResourceType.Firmware, product);

            //get from current directory./modules -> 
            string modulePath = Path.Combine(Directory.GetCurrentDirectory(), "modules", productTypeRelativePath);
            GetVersions(modulePath, ref versions);

            //check for pritatia path
            string pritatiaPath = Path.Combine(LocatorProvider.Instance.PritatiaModulesRootPath, productTypeRelativePath);
            GetVersions(pritatiaPath, ref versions);

            return versions.ToArray();
        }

        /// <summary>
        /// Retrieve all versions for named resource in provided directory
        /// </summary>
        /// <param name="path">Path to resource</param>
        /// <param name="versions">Versions to add</param>
        public void GetVersions(string path, ref List<FirmwareVersion> versions)
        {
            if (Directory.Exists(path))
            {
                foreach (var item in Directory.GetFiles(path, "*.*.*", SearchOption.TopDirectoryOnly))
                {
                    // Unlike the Version overload, each file's FirmwareVersion is kept as parsed,
                    // without converting it to a system version.
                    versions.Add(FirmwareVersion.FromPath(item));
                }
            }
        }
        #endregion
    }
}
