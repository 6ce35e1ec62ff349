using DatalogViewer.Dialog.ViewModels;
using DatalogViewer.Services;
using DatalogViewer.ViewModels;
using DatalogViewer.Views;
using Pritatia.Efi;
using Pritatia.Efi.Apps;
using Pritatia.Efi.App;
using Pritatia.Efi.Bug;
using Pritatia.Efi.Database;
using Pritatia.Efi.Datalog.Charts;
using Pritatia.Efi.Datalog.Charts.Preferences;
using Pritatia.Efi.Datalog.Charts.Views;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Resources;
using Pritatia.Efi.UserSettings;
using Prism.Ioc;
using Prism.Unity;
using System;
using System.IO;
using System.Windows;

namespace DatalogViewer
{
    /// <summary>
    /// Starts the viewer: registers what the view models resolve, then opens the shell window
    /// before its view model (which takes the main window as the dialog owner).
    /// </summary>
    public class DatalogViewerApplication : PrismApplication, IPritatiaApplication
    {
        private IApplicationInstaller _applicationUpdater;
        private IPritatiaLogger _logger;
        private Version _appVersion;

        public IPritatiaLogger Logger => _logger ??= PritatiaLogger.GetLogger("dlgv");

        public PritatiaUUID ActiveTunerId { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Sets NLog's configuration: the log gets a file under ~/.pritatia/logs, where the
            // feedback report collects it. PritatiaLogger.Destroy flushes it at exit.
            new NlogLoggerProvider("dlgvwr.txt");
            var cApp = new AppInformation(GetType().Assembly);
            var updater = new ClowdSquirrelAppUpdater("https://update.stuff", cApp, Logger);
            updater.Start();
            _appVersion = cApp.DefaultVersion;
            _applicationUpdater = updater;
            // Applies the chart library's deployment key from the charts' configuration.
            Pritatia.Efi.Charts.Charting.Initialize();

            base.OnStartup(e);
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance<IPritatiaLogger>(Logger);

            var dbProvider = DatabaseProvider.GetProvider(Logger);
            var userDb = dbProvider.GetDatabase<PritatiaUserDb>();
            containerRegistry.RegisterInstance(userDb);
            containerRegistry.RegisterInstance<ISettings>(new ApplicationSettingsImp(userDb, Logger));
            var productDb = dbProvider.GetDatabase<PritatiaProductDb>();
            containerRegistry.RegisterInstance(productDb);

            // One service answers both for the view collections and for their preferences.
            var chartViews = new ChartViewManagementService(userDb, productDb);
            containerRegistry.RegisterInstance<IViewManagementService>(chartViews);
            containerRegistry.RegisterInstance<IPreferenceService>(chartViews);

            containerRegistry.RegisterInstance<IPermissionService>(new DefaultPermissionService());
            containerRegistry.RegisterInstance<IMessageBoxService>(new MessageBoxService());
            containerRegistry.RegisterInstance<IApplicationInstaller>(_applicationUpdater);

            var pritatiaRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".pritatia");
            containerRegistry.RegisterInstance<IBugReporter>(new BugReporter(Path.Combine(pritatiaRoot, "logs"), Path.Combine(pritatiaRoot, "feedback")));

            containerRegistry.RegisterDialog<AppSettingsDialog, AppSettingsViewModel>("AppSettingsDialog");
        }

        protected override Window CreateShell()
        {
            // The first window created becomes Application.MainWindow, which the shell view model
            // needs in its constructor.
            var shell = new ApplicationShell();
            var shellViewModel = Container.Resolve<ApplicationShellViewModel>();
            shellViewModel.VersionString = $"v{_appVersion}";
            shellViewModel.Initialize();
            shell.DataContext = shellViewModel;
            shell.welcomePanel.DataContext = Container.Resolve<WelcomeViewModel>();
            return shell;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                DatabaseProvider.DestroyInstance();
            }
            catch { }

            try
            {
                PritatiaLogger.Destroy();
            }
            catch { }

            base.OnExit(e);
        }
    }
}
