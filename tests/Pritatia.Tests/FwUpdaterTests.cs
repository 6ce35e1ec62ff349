/*
 * Each test builds a ShellViewModel on a fresh Unity container that holds the bench's comms
 * manager and provider, a logger, the user database with its settings, and a dispatcher that runs
 * actions at once. It then starts a simulated module through CommsTests.Kinetis with its own
 * source address so the tests' modules stay apart. Module lists and status text are polled with
 * SpinWait rather than awaited. Flashing uses a generated temporary file, and the update test adds
 * an installer that reads a local feed directory.
 */
using FwUpdater.ViewModels;
using Pritatia.Efi.App;
using Pritatia.Efi.Apps;
using Pritatia.Efi.Comms;
using Pritatia.Efi.Comms.Endpoints;
using Pritatia.Efi.Comms.Protocol;
using Pritatia.Efi.Comms.Transport;
using Pritatia.Efi.Database;
using Pritatia.Efi.Database.User;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Sdk;
using Pritatia.Efi.UserSettings;
using Prism.Ioc;
using Prism.Unity;
using Xunit;

namespace Pritatia.Tests;

/// <summary>
/// FwUpdater's window model on the adapter stand-in, with the registrations FwUpdaterApplication makes
/// (the dispatcher runs actions at once, under a lock the test reads the list with).
/// </summary>
[Collection("comms")]
public class FwUpdaterTests
{
    private readonly CommsBench _bench;
    /// <summary>
    /// Shared by the dispatcher and by Listed, so reading Modules cannot overlap a dispatched
    /// change to the list.
    /// </summary>
    private readonly object _ui = new();

    public FwUpdaterTests(CommsBench bench) => _bench = bench;

    private sealed class InlineDispatcher(object gate) : IDispatcher
    {
        /// <summary>
        /// Runs the action on the calling thread; a reader holding the same gate waits until the
        /// action finishes.
        /// </summary>
        public void Invoke(Action action) { lock (gate) action(); }
    }

    /// <summary>
    /// The more callback runs after the base registrations and before construction, so the view
    /// model can resolve what it adds, such as the installer in the update test.
    /// </summary>
    private ShellViewModel Shell(Action<IContainerExtension> more = null)
    {
        IContainerExtension ioc = new UnityContainerExtension();
        var logProvider = _bench.Manager.LoggerProvider;
        var logger = logProvider.GetLogger("fwup");
        ioc.RegisterInstance<IPritatiaLogger>(logger);
        ioc.RegisterInstance<IPritatiaLoggerProvider>(logProvider);
        ioc.RegisterInstance<IDispatcher>(new InlineDispatcher(_ui));
        var userDb = DatabaseProvider.GetProvider(logger).GetDatabase<PritatiaUserDb>();
        ioc.RegisterInstance(userDb);
        ioc.RegisterInstance<ISettings>(new ApplicationSettingsImp(userDb, logger));
        ioc.RegisterInstance(_bench.Manager);
        ioc.RegisterInstance(_bench.Provider);
        more?.Invoke(ioc);
        return new ShellViewModel(ioc);
    }

    private ModuleAvailableEventArgs Listed(ShellViewModel vm, SimModule sim)
    {
        ModuleAvailableEventArgs found = null;
        // Matches the module whose endpoint, cast to short, equals the simulator's source,
        // retrying for up to 5000 ms; if nothing matches in time, found is left null.
        SpinWait.SpinUntil(() => { lock (_ui) return (found = vm.Modules.FirstOrDefault(m => (short)m.Descriptor.Endpoint == sim.Source)) != null; }, 5000);
        return found;
    }

    private static string FirmwareFile()
    {
        string path = Path.Combine(Path.GetTempPath(), "fw-" + Guid.NewGuid().ToString("N") + ".bin");
        // Bytes wrap modulo 256, so i = 100 gives 300, stored as 44; the content is the same on
        // every run.
        File.WriteAllBytes(path, Enumerable.Range(0, 8192).Select(i => (byte)(i * 3)).ToArray());
        return path;
    }

    private static bool Ended(ShellViewModel vm) =>
        SpinWait.SpinUntil(() => vm.StatusText is string s && (s.StartsWith("Done") || s.StartsWith("Failed")), 20000);

    [Fact]
    public void RefreshListsTheModuleThatAnswersTheAnnouncementRequest()
    {
        using var sim = CommsTests.Kinetis(0x1F1);
        var vm = Shell();

        vm.RefreshCommand.Execute();

        var listed = Listed(vm, sim);
        Assert.NotNull(listed);
        Assert.Equal(Products.MiniNosV2, listed.Module.Product);
    }

    [Fact]
    public void FlashingAFileToTheSelectedModuleEndsCompleteAndDone()
    {
        using var sim = CommsTests.Kinetis(0x1F2);
        var vm = Shell();
        vm.RefreshCommand.Execute();
        vm.SelectedModule = Listed(vm, sim);
        vm.FirmwareFilePath = FirmwareFile();
        var statuses = new List<string>();
        // The handler may run on another thread, so adding to the list and the later check share a
        // lock.
        vm.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(vm.StatusText)) lock (statuses) statuses.Add(vm.StatusText); };

        vm.FlashCommand.Execute();

        Assert.True(Ended(vm));
        Assert.StartsWith("Done", vm.StatusText);
        lock (statuses) Assert.DoesNotContain(statuses, string.IsNullOrEmpty);
        Assert.Equal(100, vm.Progress);
        // At least one command the simulator received must have a low part of 0x103, as computed
        // by CommsTests.Low.
        Assert.Contains(sim.Commands, c => CommsTests.Low(c) == 0x103);
    }

    [Fact]
    public void FlashWithNoModuleOrNoFileIsRefusedAsStatus()
    {
        using var sim = CommsTests.Kinetis(0x1F3);
        var vm = Shell();
        vm.FirmwareFilePath = FirmwareFile();

        vm.FlashCommand.Execute();
        // No module is selected yet, so the flash is refused with this exact text even though a
        // file is set.
        Assert.Equal("Failed: No endpoint or already updating", vm.StatusText);

        vm.RefreshCommand.Execute();
        vm.SelectedModule = Listed(vm, sim);
        vm.FirmwareFilePath = Path.Combine(Path.GetTempPath(), "no-such-firmware.bin");
        vm.FlashCommand.Execute();
        Assert.StartsWith("Failed: Could not find file", vm.StatusText);
        // Both refusals happen before any command with a low part of 0x100 reaches the module.
        Assert.DoesNotContain(sim.Commands, c => CommsTests.Low(c) == 0x100);
    }

    [Fact]
    public async Task UpdateCheckOffersANewerReleaseFromTheFeed()
    {
        string feed = Path.Combine(Path.GetTempPath(), "fwfeed-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(feed);
        // One RELEASES line with a 40-character hash field, the package name carrying version
        // 99.0.0, and a size of 1234.
        File.WriteAllText(Path.Combine(feed, "RELEASES"), new string('A', 40) + " FwUpdater-99.0.0-full.nupkg 1234\n");
        var updater = new ClowdSquirrelAppUpdater(feed, new AppInformation(typeof(FwUpdaterTests).Assembly), null);
        updater.Start();

        var vm = Shell(ioc => ioc.RegisterInstance<IApplicationInstaller>(updater));

        Assert.True(SpinWait.SpinUntil(() => vm.UpdateAvailable, 5000));
        Assert.Equal(new Version(99, 0, 0), updater.NextVersion);

        // The feed lacks the package, so the download fails; a new check offers it again.
        Assert.False(await updater.DownloadUpdate(updater.NextVersion));
        Assert.Equal(UpdateStages.Failed, updater.Status.Stage);
        await updater.CheckForUpdates();
        // Checking again moves the stage from Failed back to WaitForDownload.
        Assert.Equal(UpdateStages.WaitForDownload, updater.Status.Stage);
    }
}
