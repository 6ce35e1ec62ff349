/*
 * Starts the updater as a WPF Prism application and wires up its services. OnStartup first creates
 * the file logger provider, because the lazy Logger property reads it. It then starts an update
 * check for the running assembly, records that assembly's version and suffix, and copies the
 * bundled modules into the shared modules folder. Only after that does it call base.OnStartup,
 * which in Prism runs RegisterTypes and CreateShell. RegisterTypes registers the logger,
 * databases, settings, transport and endpoint objects as single instances. OnExit tears down the
 * database provider and the logger provider.
 */
using Pritatia.Efi;
using Pritatia.Efi.App;
using Pritatia.Efi.Apps;
using Pritatia.Efi.Comms.Endpoints;
using Pritatia.Efi.Comms.Transport;
using Pritatia.Efi.Database;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Resources;
using Pritatia.Efi.UserSettings;
using FwUpdater.ViewModels;
using Prism.Ioc;
using Prism.Unity;
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace FwUpdater
{

    public class FwUpdaterApplication : PrismApplication, IPritatiaApplication, IAssemblyVersionProvider
    {
        /// <summary>
        /// Assigned in OnStartup only after the modules are installed; RegisterTypes registers it
        /// only when it is non-null.
        /// </summary>
        private IApplicationInstaller _applicationUpdater;

        protected IPritatiaLogger _logger;
        IPritatiaLoggerProvider _logProvider;

        // global app version. updaters check this against a manifest
        private Version _appVersion;
        private string _appVersionSuffix;

        public IPritatiaLogger Logger
        {
            get
            {
                // Lazy creation needs _logProvider to be set first, so OnStartup builds the
                // provider before anything reads Logger; every caller then shares one "fwup"
                // logger.
                if (_logger == null)
                {
                    _logger = _logProvider.GetLogger("fwup");
                }

                return _logger;
            }
        }

        public PritatiaUUID ActiveTunerId { get; set; }

        protected override Window CreateShell()
        {
            var vm = new ShellViewModel(this.Container as IContainerExtension);
            var shell = new Shell() { DataContext = vm };
            return shell;
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Runs from base.OnStartup, by which point _logProvider exists, so this creates or
            // reuses the shared logger.
            containerRegistry.RegisterInstance<IPritatiaLogger>(Logger);
            containerRegistry.RegisterInstance<IPritatiaLoggerProvider>(_logProvider);
            containerRegistry.RegisterInstance<IDispatcher>(new AppDispatcher(Dispatcher));

            var dbProvider = DatabaseProvider.GetProvider(Logger);
            var userDb = dbProvider.GetDatabase<PritatiaUserDb>();
            containerRegistry.RegisterInstance(userDb);

            // The settings wrap the user database, so the database must be fetched first.
            containerRegistry.RegisterInstance<ISettings>(new ApplicationSettingsImp(userDb, Logger));

            var productDb = dbProvider.GetDatabase<PritatiaProductDb>();
            containerRegistry.RegisterInstance<PritatiaProductDb>(productDb);

            var transportManager = new TransportManager(_logProvider);
            containerRegistry.RegisterInstance(transportManager);
            // The endpoint provider takes the transport manager, so the manager is created and
            // registered first.
            var endpointProvider = new EndpointProvider(transportManager, _logProvider);
                containerRegistry.RegisterInstance(endpointProvider);

            // register for ui convenience of running apps
            containerRegistry.RegisterInstance<IAssemblyVersionProvider>(this);

            if (_applicationUpdater != null)
            {
                containerRegistry.RegisterInstance<IApplicationInstaller>(_applicationUpdater);
            }
        }


        /// <summary>
        /// Very early in the startup process we perform an update check,
        /// then install the bundled modules.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            _logProvider = new NlogLoggerProvider("fwupdtr.txt");

          // Describes the running assembly; its DefaultVersion and VersionSuffix are what
          // GetVersion later reports.
          var cApp = new AppInformation(GetType().Assembly); // current app image, the version thats running

            var updater = new ClowdSquirrelAppUpdater("https://update.stuff", cApp, Logger);

            updater.Start();

            _appVersion = cApp.DefaultVersion;
            // some apps will release multple suffixes for each version
            _appVersionSuffix = cApp.VersionSuffix;

            Logger.Info($"DefaultV:{cApp.DefaultVersion} UpdtrV:{updater.CurrentVersion} Suff:{_appVersionSuffix}" );

            // Modules are copied before base.OnStartup, so they are in place before the container
            // and shell are built.
            InstallModules(cApp);

            // Set before base.OnStartup so that RegisterTypes sees it and registers it.
            _applicationUpdater = updater;

            base.OnStartup(e);
        }

        // copy the bundled modules into the shared modules folder in the user's /.pritatia folder

        public void InstallModules(IInstallableApplication targetApp)
        {
            // Starts as "" so the catch block can still log it if GetDirectoryName throws.
            var installer = "";
            try
            {
                installer = Path.GetDirectoryName(targetApp.FullPath);
                // where all our modules/shared components were supplied.
                var relModFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "modules");

                // copy all modules to .pritatia folder, overwrite
                if (Directory.Exists(relModFolder))
                {
                    var libFldr = LocatorProvider.Instance.PritatiaModulesRootPath;

                    // Create the subfolders
                    foreach (string dirPath in Directory.EnumerateDirectories(relModFolder, "*", SearchOption.AllDirectories))
                    {
                        // Gives the path relative to the modules folder, for example
                        // base\modules\a\b becomes \a\b. The leading separator is then trimmed,
                        // because Path.Combine would treat \a\b as rooted and drop libFldr.
                        var locDir = dirPath.Replace(relModFolder, "");
                        //Create all of the directories
                        locDir = locDir.TrimStart(new char[] { Path.DirectorySeparatorChar });
                        // Every directory is created before any file copy, so each File.Copy finds
                        // its target folder.
                        Directory.CreateDirectory(Path.Combine(libFldr, locDir));
                    }

                    // Copy all the files & Replaces any files with the same name
                    foreach (string sourcePath in Directory.EnumerateFiles(relModFolder, "*", SearchOption.AllDirectories))
                    {
                        var locFile2 = sourcePath.Replace(relModFolder, "");
                        locFile2 = locFile2.TrimStart(new char[] { Path.DirectorySeparatorChar });

                        var newPath = Path.Combine(libFldr, locFile2);
                        // Overwrites any existing file of the same name, so the bundled copy
                        // always replaces what was there.
                        File.Copy(sourcePath, newPath, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure stops the remaining copies and is logged only as a warning; startup
                // goes on.
                Logger.Warning("instllng:" + targetApp.FullPath + " from:" + installer + ":" + ex.Message);
            }
        }
        protected override void OnExit(ExitEventArgs e)
        {
            // Each teardown step has its own try, so a failing database teardown does not skip
            // logger disposal or base.OnExit.
            try
            {
                DatabaseProvider.DestroyInstance();
            }
            catch { }

            try
            {
                ((IDisposable)_logProvider)?.Dispose();
            }
            catch { }

            base.OnExit(e);
        }

        #region IAssemblyVersionProvider

        /// <summary>
        /// Returns the values captured in OnStartup; before that they are null.
        /// </summary>
        public Version GetVersion(out string applicationVersionString)
        {
            applicationVersionString = _appVersionSuffix;
            return _appVersion;
        }

        #endregion
    }
}
