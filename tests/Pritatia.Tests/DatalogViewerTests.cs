/*
 * Drives DatalogViewer view models and services against the same real user and product databases
 * as CoreDatabaseTests, in the same "CoreDatabase" collection so the two never run in parallel.
 * xUnit builds a new instance for each test, so each test gets its own temp folder and a Unity
 * container filled by the constructor. The container holds the logger, both databases, settings
 * over the user database, one chart view service registered under two interfaces, a permission
 * service and a bug reporter writing under the temp folder. Dispose removes the folder. Sample
 * logs are copied into the folder before opening, and tests that change stored settings or rows
 * put them back at the end, since the user database outlives each test.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using DatalogViewer.Dialog.ViewModels;
using DatalogViewer.Models;
using DatalogViewer.Services;
using DatalogViewer.ViewModels;
using DatalogViewer.ViewModels.Compare;
using Pritatia.Efi;
using Pritatia.Efi.Bug;
using Pritatia.Efi.Charts;
using Pritatia.Efi.Database;
using Pritatia.Efi.Hardware;
using Pritatia.Efi.Database.User;
using Pritatia.Efi.Datalog;
using Pritatia.Efi.Datalog.Charts;
using Pritatia.Efi.Datalog.Charts.Preferences;
using Pritatia.Efi.Datalog.Charts.Views;
using Pritatia.Efi.Datalog.IO;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Resources;
using Pritatia.Efi.Sdk;
using Pritatia.Efi.UserSettings;
using Prism.Ioc;
using Prism.Unity;
using Xunit;

namespace Pritatia.Tests
{
    /// <summary>
    /// DatalogViewer's dialog and start logic, through the paths that touch no WPF type. The
    /// container holds what DatalogViewerApplication.RegisterTypes registers.
    /// </summary>
    [Collection("CoreDatabase")]
    public class DatalogViewerTests : IDisposable
    {
        /// <summary>
        /// Per instance, and so per test, because xUnit constructs the class anew for each test.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), $"dlv-{Guid.NewGuid():N}");
        private readonly IContainerExtension _container = new UnityContainerExtension();
        private readonly PritatiaUserDb _userDb;

        public DatalogViewerTests()
        {
            Directory.CreateDirectory(_dir);
            var logger = PritatiaLogger.SafeLogger();
            var provider = DatabaseProvider.GetProvider(logger);
            _userDb = provider.GetDatabase<PritatiaUserDb>();
            var productDb = provider.GetDatabase<PritatiaProductDb>();
            // The one ChartViewManagementService object is registered as both
            // IViewManagementService and IPreferenceService, so both resolve to the same object.
            var chartViews = new ChartViewManagementService(_userDb, productDb);
            _container.RegisterInstance<IPritatiaLogger>(logger);
            _container.RegisterInstance(_userDb);
            _container.RegisterInstance(productDb);
            _container.RegisterInstance<ISettings>(new ApplicationSettingsImp(_userDb, logger));
            _container.RegisterInstance<IViewManagementService>(chartViews);
            _container.RegisterInstance<IPreferenceService>(chartViews);
            _container.RegisterInstance<IPermissionService>(new DefaultPermissionService());
            // Logs and feedback go under the test folder. The feedback test writes its
            // supplemental file into "<dir>/logs" for this reporter to find.
            _container.RegisterInstance<IBugReporter>(new BugReporter(Path.Combine(_dir, "logs"), Path.Combine(_dir, "feedback")));
        }

        /// <summary>
        /// The recursive delete also removes the copied logs and any feedback archive written
        /// during the test.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>A copy of a shipped sample log, so writes don't touch the original.</summary>
        private string SampleLog(string name = "Sample-Dyno-Run.hdl")
        {
            // The GUID prefix keeps every copy unique, so copying a sample twice into one folder
            // never hits File.Copy's refusal to overwrite.
            var path = Path.Combine(_dir, $"{Guid.NewGuid():N}-{name}");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "SampleLogs", name), path);
            return path;
        }

        private FileDatalogViewModel OpenLog(string path) => new FileDatalogViewModel(new Uri(path), _container);

        [Fact]
        public void ChangeLogPageIsBuiltFromTheShippedFile()
        {
            var previous = Directory.GetCurrentDirectory();
            // The expected text is read through a path relative to the working directory. The
            // directory is switched to the build output folder and restored in finally, even when
            // an assertion fails, so other tests keep the original directory.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            try
            {
                var vm = new ChangeLogViewModel();
                Assert.Equal(File.ReadAllText(Path.Combine("ChangeLog", "ChangeLog.html")), vm.ChangelogHtmlString);
                Assert.Contains("Change Log", vm.ChangelogHtmlString);
            }
            finally
            {
                Directory.SetCurrentDirectory(previous);
            }
        }

        [Fact]
        public void OpenedLogGoesOnTheRecentListAndRemovingItTakesItOff()
        {
            // Pushed as the shell does: the value is the item's ToString(true) form and the key is
            // its LocalSource. The item is read back with FromString, and its Name is the file
            // name without extension.
            var log = OpenLog(SampleLog());
            var item = log.RecentItem;
            // as ApplicationShellViewModel.ShowLogFile pushes it
            CircularStack.Get(_userDb, "wlcm").Push(item.ToString(true), item.LocalSource);

            // as WelcomeViewModel reads the list back
            var recent = CircularStack.Get(_userDb, "wlcm").Items.Select(i => RecentLogItem.FromString(i.ToString())).ToList();
            // Single fails the test both when the opened log is missing and when it appears twice.
            var found = recent.Single(r => r.Equals(item));
            Assert.Equal(Path.GetFileNameWithoutExtension(item.LocalSource), found.Name);

            // as WelcomeViewModel removes an entry
            CircularStack.Get(_userDb, "wlcm").Remove(found.ToString(true));
            Assert.DoesNotContain(CircularStack.Get(_userDb, "wlcm").Items.Select(i => RecentLogItem.FromString(i.ToString())), r => r.Equals(item));
        }

        [Fact]
        public void SettingsPagesCommitToTheSettingsAndAReopenShowsThem()
        {
            var settings = _container.Resolve<ISettings>();
            // The current chart settings and toolbar flag are captured here and written back at
            // the end, because commits persist in the shared user database.
            var original = new ChartSettings(settings);
            var originalToolbar = settings.Get("toolbrVis", true);
            // Registered before the settings page is built from the container.
            _container.RegisterInstance<IChartSettings>(new ChartSettings(settings));
            var chart = new ChartSettingsViewModel(_container, null);
            // Adding 1 guarantees a value unlike the stored one, so the page turns Dirty whatever
            // the current setting is; toggling the toolbar flag does the same.
            var width = chart.Settings.CursorWidth + 1;
            chart.Settings.CursorWidth = width;
            chart.Settings.WheelZoomMode = ZoomMode.Both;
            var global = new GlobalSettingsViewModel(_container, null);
            global.ToolbarVisible = !global.ToolbarVisible;
            var toolbar = global.ToolbarVisible;

            Assert.True(chart.Dirty);
            Assert.True(global.Dirty);
            chart.CommitChanges();
            global.CommitChanges();

            // Fresh view models and a fresh ChartSettings read back the committed values, which
            // proves they reached ISettings and not just the in-memory objects.
            var reopened = new ChartSettingsViewModel(_container, null);
            Assert.Equal(width, reopened.Settings.CursorWidth);
            Assert.Equal(ZoomMode.Both, reopened.Settings.WheelZoomMode);
            Assert.Equal(width, new ChartSettings(settings).CursorWidth);
            Assert.Equal(toolbar, new GlobalSettingsViewModel(_container, null).ToolbarVisible);
            Assert.False(reopened.Dirty);

            original.Save(settings);
            settings.Set("toolbrVis", originalToolbar);
        }

        [Fact]
        public void FeedbackMakesASnapshotHoldingTheTextAndTheSupplementalFiles()
        {
            // The bug reporter was given "<dir>/logs", so this file should land in the archive as
            // "supplemental/dlgv.txt".
            Directory.CreateDirectory(Path.Combine(_dir, "logs"));
            File.WriteAllText(Path.Combine(_dir, "logs", "dlgv.txt"), "log line");
            var vm = new FeedbackViewModel(_container);
            // OK stays disabled until some feedback text is entered.
            Assert.False(vm.OkCommand.CanExecute());

            vm.Feedback = "The chart froze.";
            Assert.True(vm.OkCommand.CanExecute());
            vm.OkCommand.Execute();

            // The checks right after Execute expect the snapshot to be complete, with Selected
            // holding the archive's path.
            Assert.True(vm.Result);
            Assert.Equal(100, vm.Progress);
            using var zip = ZipFile.OpenRead(vm.Selected);
            using (var reader = new StreamReader(zip.GetEntry("feedback.txt").Open()))
            {
                Assert.Equal("The chart froze.", reader.ReadToEnd());
            }
            Assert.NotNull(zip.GetEntry("supplemental/dlgv.txt"));
        }

        [Fact]
        public void LogPropertiesWriteTheEditedNoteIntoTheLog()
        {
            var path = SampleLog();
            var vm = new LogPropertiesViewModel(OpenLog(path), _container);
            vm.Notes = "Second gear pull, new plugs";
            vm.OkCommand.Execute();

            Assert.True(vm.Result);
            // Every record is drained through ReadNext before Notes is checked; the test expects
            // the saved note once the reader reaches the end.
            using var reader = new DatalogReader(path, null);
            while (reader.ReadNext() != null) { }
            Assert.Equal("Second gear pull, new plugs", reader.Notes);
        }

        [Fact]
        public void ComparisonNeedsTwoLogsAndThenOpensWithBoth()
        {
            var logs = new System.Collections.ObjectModel.ObservableCollection<BaseLogViewViewModel>
            {
                OpenLog(SampleLog()),
                OpenLog(SampleLog("Sample-Street-Pull.hdl"))
            };
            var vm = new ComparisonSelectionViewModel(logs);
            // With one log checked, OK cannot execute. Calling Execute anyway leaves Result false;
            // the second check then lets it succeed.
            vm.Logs[0].IsChecked = true;
            Assert.False(vm.OkCommand.CanExecute());
            vm.OkCommand.Execute();
            Assert.False(vm.Result);

            vm.Logs[1].IsChecked = true;
            Assert.True(vm.OkCommand.CanExecute());
            vm.OkCommand.Execute();
            Assert.True(vm.Result);

            var comparison = new ComparisonViewModel(vm.Selected, _container);
            Assert.Equal(2, comparison.CompareCount);
            Assert.True(comparison.Comparing);
            // The comparison keeps the selection order, so the second log's source is DataSet[1].
            Assert.Equal(logs[1].Primary.SourceUri, comparison.DataSet[1].SourceUri);
        }

        [Fact]
        public void TunerServiceNamesTheSourceByItsStoredInstanceElseByProduct()
        {
            // A random serial lets the row be created without clashing with instances stored
            // earlier in the run. Next stays below int.MaxValue, so serial + 1 cannot overflow.
            var serial = (ulong)new Random().Next(1, int.MaxValue);
            var instance = new UserProductInstance(Products.TerminatorX, serial, "Blue car");
            _userDb.Serialize(instance);
            var svc = new TunerService(_container);

            Assert.Equal("Blue car", svc.ProductLookup(new LogSourceIdentifier(Products.TerminatorX, serial)).Name);
            // Serial + 1 has no stored instance, except by a chance match with another row, so the
            // name falls back to the product's enum name.
            Assert.Equal(Products.TerminatorX.ToString(), svc.ProductLookup(new LogSourceIdentifier(Products.TerminatorX, serial + 1)).Name);
            // Deleted so the shared user database does not keep this instance for later tests.
            _userDb.Delete(instance);
        }
    }
}
