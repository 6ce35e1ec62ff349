/*
 * Wraps a Squirrel UpdateManager to find, download and apply releases from an ordered list of feed
 * URLs, and handles Squirrel's install, update and uninstall hooks. Start reads the installed
 * version and registers the hooks. CheckForUpdates picks the first feed offering releases and
 * caches its UpdateInfo and index, which DownloadUpdate and ApplyUpdate then reuse. The shared
 * Status moves through stages that gate each call, and a non-null _updateManager marks an
 * operation in progress, so every method nulls it when done.
 */
using Pritatia.Efi.App;
using Pritatia.Efi.Logging;
using NuGet.Versioning;
using Squirrel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Pritatia.Efi.Apps
{
    public class ClowdSquirrelAppUpdater : BaseAppUpdater
    {
        /// <summary>
        /// Versions are kept as NuGet semantic versions; CurrentVersion and NextVersion convert
        /// them to System.Version on each read, dropping the release label.
        /// </summary>
        SemanticVersion? _currSemanticVersion;
        SemanticVersion? _nextSemanticVersion;

        /// <summary>
        /// UpdateInfo from the last successful check; DownloadUpdate and ApplyUpdate refuse to run
        /// while it is null, and Dispose clears it.
        /// </summary>
        UpdateInfo? _currentUpdateInfo;


        public override Version? CurrentVersion { get { return ToVersion(_currSemanticVersion); } }
        public override Version? NextVersion { get { return ToVersion(_nextSemanticVersion); } }



        /// <summary>
        /// Compares only Major, Minor and Patch, so 1.2.3-beta against 1.2.3 gives false; an
        /// unknown current or next version also gives false.
        /// </summary>
        public override bool IsUpdateable
        {
            get
            {
                if (_nextSemanticVersion == null || _currSemanticVersion == null)
                {
                    return false;
                }
                return _currSemanticVersion.Major != _nextSemanticVersion.Major ||
                    _currSemanticVersion.Minor != _nextSemanticVersion.Minor ||
                    _currSemanticVersion.Patch != _nextSemanticVersion.Patch;
            }
        }

        /// <summary>
        /// Non-null only while an operation holds the manager; the check, download and apply
        /// methods treat it as busy and skip, so each path sets it back to null afterwards, because
        /// disposing through using does not clear the field.
        /// </summary>
        UpdateManager? _updateManager;
        /// <summary>
        /// Passed to Squirrel's CheckForUpdate as its ignore-delta flag, so the check plans with
        /// full packages only.
        /// </summary>
        bool IgnoreDeltaUpdates = true;
        /// <summary>
        /// Index into UpdateSources of the feed that offered the cached update, or -1 when none;
        /// download and apply reconnect to this same feed.
        /// </summary>
        int _currentSourceUrlIndex = -1;
        public ClowdSquirrelAppUpdater(string updateSource, IInstallableApplication app, IPritatiaLogger logger) :
                    base(updateSource, app, logger)
        {
            // Seeds the current version from the application's default until Start reads the
            // installed one.
            _currSemanticVersion = ToSemanticVersion(app.DefaultVersion);
        }


        /// <summary>
        /// With tools, builds AppDirectory\current\&lt;entry assembly file name&gt;. Without,
        /// replaces the last "staging" in the entry assembly path with "current"; the 7 skipped
        /// characters are the length of "staging", so C:\x\staging\a.exe becomes
        /// C:\x\current\a.exe, and a path without "staging" comes back unchanged.
        /// </summary>
        public static string GetClowdAppPath(IAppTools? tools = null)
        {
            Assembly? me = Assembly.GetEntryAssembly();
            if (tools != null)
            {
                return Path.Combine(tools.AppDirectory, "current", Path.GetFileName(me.Location));
            }
            else
            {
                string path = me.Location;
                string app = me.GetName().Name;
                int i = path.LastIndexOf("staging");
                if (i != -1)
                    path = path.Substring(0, i) + "current" + path.Substring(i + 7);
                return path;
            }
        }

        /// <summary>
        /// Only the first update source is contacted. On an installed instance it records the exe
        /// path and app id on App and hands the lifecycle hooks to Squirrel; either way it then
        /// reads the installed version. Returns true only when nothing threw.
        /// </summary>
        public override bool Start()
        {
            bool result = false;
            bool aroundStagging = false;
            try
            {
                using (_updateManager = new UpdateManager(UpdateSources[0]))
                {
                    if (_updateManager.IsInstalledApp)
                    {
                        string fname = Path.GetFileName(Assembly.GetEntryAssembly().Location);
                        string fpath = Path.Combine(_updateManager.AppDirectory, fname);
                        App.FullPath = fpath;
                        App.Name = _updateManager.Config.AppId;

                        SquirrelAwareApp.HandleEvents(
                                          onInitialInstall: (v, t) => OnInitialInstall(v, t),
                                          onAppUpdate: (v, t) => OnAppUpdate(v, t),
                                          onAppUninstall: (v, t) => OnAppUninstall(v, t),
                                          onEveryRun: (v, t, f) => OnEveryRun(v, t, f));
                    }
                    else
                    {
                        Logger.Warning("Not an installed instance:" + App.FullPath);
                    }

                    _currSemanticVersion = _updateManager.CurrentlyInstalledVersion();
                }
                result = true;
            }
            catch (Exception ex)
            {
                Logger.Error("Starting updater:" + ex.Message + ":" + ex.StackTrace);
                // On failure the current version falls back to the calling assembly's version, and
                // the flag marks that fallback in the final log line.
                Version? verAssy = Assembly.GetCallingAssembly().GetName().Version;
                _currSemanticVersion = ToSemanticVersion(verAssy);
                aroundStagging = true;
            }
            finally
            {
                // Runs on success and failure alike: if neither the installed nor the assembly
                // version was obtained, the application's default becomes the current version.
                if (_currSemanticVersion == null)
                {
                    _currSemanticVersion = ToSemanticVersion(App.DefaultVersion);
                }
            }
            // Clears the busy marker; using disposed the manager but left the field set, which
            // would make every later CheckForUpdates skip.
            _updateManager = null;
            Logger.Info($"SqrlUpdr:v({_currSemanticVersion}) ass?{aroundStagging}");
            return result;
        }
        /// <summary>
        /// Keeps Major.Minor.Patch only, so the release label is lost and the result's Revision is
        /// undefined (-1).
        /// </summary>
        Version? ToVersion(NuGet.Versioning.SemanticVersion? sv)
        {
            if (sv == null)
                return null;
            return new Version(sv.Major, sv.Minor, sv.Patch);
        }

        /// <summary>
        /// Maps Build to Patch and turns Revision into the release label through
        /// PritatiaBitConverter.ToReleaseType, so Version(2,3,4,r) becomes 2.3.4-&lt;label for
        /// r&gt;.
        /// </summary>
        NuGet.Versioning.SemanticVersion? ToSemanticVersion(Version? v)
        {
            if (v == null)
                return null;
            return new NuGet.Versioning.SemanticVersion(v.Major, v.Minor, v.Build,
                                        PritatiaBitConverter.ToReleaseType(v.Revision).ToString());
        }

        public override async Task<Version?> CheckForUpdates()
        {

            // A cached result or a running operation short-circuits the check, so a second call
            // returns the first result without contacting any feed. After a failed download or
            // apply the feeds are checked again, so the update can be retried.
            if ((_currentUpdateInfo != null && Status.Stage != UpdateStages.Failed) || _updateManager != null)
            {
                Logger.Info($"chkupd:skipped {Status},{_currentUpdateInfo},{_updateManager}");
                // Returns the cached feed's future version, or null when nothing was cached and
                // the skip came from a running operation.
                return _currentUpdateInfo == null ? null : ToVersion(_currentUpdateInfo.FutureReleaseEntry.Version);
            }
            Status.Stage = UpdateStages.CheckForUpdate;
            Status.Completed = 0;
            // Cleared before the scan so an earlier feed choice cannot outlive a new check.
            _currentSourceUrlIndex = -1;
            _currentUpdateInfo = null;
            NuGet.Versioning.SemanticVersion? nextVersion = null;
            // Feeds are tried in list order; the first offering at least one release to apply wins
            // and ends the loop. A feed that throws or offers nothing is logged and the next one
            // is tried.
            for (int i = 0; i < UpdateSources.Count; i++)
            {
                string url = UpdateSources[i];

                try
                {
                    UpdateInfo? v = null;
                    using (_updateManager = new UpdateManager(url))
                    {
                        // Progress is written into the shared Status and broadcast, so listeners
                        // see the CheckForUpdate stage with a rising Completed value.
                        v = await _updateManager.CheckForUpdate(IgnoreDeltaUpdates, (progress) =>
                            {
                                Status.Completed = progress;
                                OnProgressUpdate(Status);
                            });
                        if (v != null)
                        {
                            string msg = "fnd updt src[" + url + "]:";
                            msg += (v.LatestLocalReleaseEntry != null ? v.LatestLocalReleaseEntry.Version.ToString() : "UNKNWN");
                            msg += " -> " + (v.FutureReleaseEntry != null ? v.FutureReleaseEntry.Version.ToString() : "UNKNWN");
                            Logger.Info(msg);
                            // Release notes are only logged; a failure to fetch them is logged and
                            // does not drop the update.
                            try
                            {
                                Dictionary<ReleaseEntry, string?> relNotes =
                                                    v.FetchReleaseNotes(ReleaseNotesFormat.Markdown);

                                foreach (var te in relNotes.Keys)
                                {
                                    Logger.Warning(te.EntryAsString + ":<" + relNotes[te] + ">");
                                }

                            }
                            catch (Exception ex)
                            {
                                Logger.Warning("Fetching relnotes:" + ex.Message);
                            }

                            Logger.Info("relcnt:" + v.ReleasesToApply.Count());

                            // An UpdateInfo with no releases to apply means this feed has nothing
                            // newer, so it is not cached.
                            if (v.ReleasesToApply.Count() > 0)
                            {
                                foreach (var release in v.ReleasesToApply)
                                {
                                    Logger.Info("toappl:" + release.EntryAsString);
                                }
                                _currentUpdateInfo = v;
                                _currentSourceUrlIndex = i;
                                nextVersion = _currentUpdateInfo.FutureReleaseEntry.Version;
                                break;
                            }

                        }

                        _updateManager.Dispose();
                    }
                }
                catch (System.Net.WebException wex)
                {
                    Logger.Warning("web ex fr:" + url + ":" + wex.Message);
                }
                catch (Exception ex)
                {
                    Logger.Error("chkn app fr:" + url + ":" + ex.Message);
                }
            }
            _updateManager = null;

            Status.Completed = 0;
            // Found: the stage becomes WaitForDownload, the one stage DownloadUpdate accepts. Not
            // found: Idle, and _nextSemanticVersion keeps whatever an earlier check stored, null
            // if none did.
            if (_currentUpdateInfo != null && _currentSourceUrlIndex != -1)
            {
                _nextSemanticVersion = nextVersion;
                Logger.Info($"Caching:{_nextSemanticVersion}");
                Status.Stage = UpdateStages.WaitForDownload;
            }
            else
            {
                Status.Stage = UpdateStages.Idle;
            }
            OnProgressUpdate(Status);
            return ToVersion(_nextSemanticVersion);
        }

        /// <summary>
        /// Needs a prior successful CheckForUpdates that left the stage at WaitForDownload, with no
        /// operation running. Downloads every cached release from the same feed, then either
        /// applies them at once, ending in Applied, or stops at WaitForApply for ApplyUpdate.
        /// Returns true unless download or apply threw.
        /// </summary>
        public override async Task<bool> DownloadUpdate(Version? targetVersion, bool applyUpdate = false)
        {

            if (_currentUpdateInfo == null || _currentSourceUrlIndex == -1)
            {
                Logger.Warning("Downloading: currinfo null - app mst chk updts frst:" + _currentSourceUrlIndex);
                return false;
            }

            if (Status.Stage != UpdateStages.WaitForDownload || _updateManager != null)
            {
                if (App != null)
                {
                    Logger.Info("dwnld:skipped" + Status + " " + _currentUpdateInfo + " " + _updateManager);
                }
                return false;
            }


            Status.Stage = UpdateStages.Downloading;
            Status.Completed = 0;

            bool result = false;

            try
            {
                // Reconnects to the feed recorded by the check, not to UpdateSources[0].
                using (_updateManager = new UpdateManager(UpdateSources[_currentSourceUrlIndex]))
                {
                    if (_currentUpdateInfo.ReleasesToApply != null)
                    {
                        foreach (var release in _currentUpdateInfo.ReleasesToApply)
                        {
                            Logger.Info("dwnld:" + release.Version + " " + release.EntryAsString);
                        }

                        await _updateManager.DownloadReleases(_currentUpdateInfo.ReleasesToApply,
                                        (progress) =>
                                        {
                                            Status.Completed = progress;
                                            OnProgressUpdate(Status);
                                        });

                        if (applyUpdate)
                        {
                            Logger.Info("applying ...");
                            Status.Stage = UpdateStages.Applying;
                            Status.Completed = 0;
                            OnProgressUpdate(Status);
                            string? strPath = await _updateManager.ApplyReleases(_currentUpdateInfo,
                                                (progress) =>
                                                {
                                                    Status.Completed = progress;
                                                    OnProgressUpdate(Status);
                                                });
                            Logger.Info("applied:" + strPath);
                            Status.Stage = UpdateStages.Applied;
                            Status.Completed = 0;
                        }
                        else
                        {
                            Status.Stage = UpdateStages.WaitForApply;
                            Status.Completed = 0;
                        }
                    }
                }
                result = true;
            }
            catch (Exception ex)
            {
                string msg = "dwnldn:" + ex.Message;
                Exception? inr = ex.InnerException;
                if (inr != null) msg += " inr:" + inr.Message;
                Logger.Error(msg);
                // Failed blocks both DownloadUpdate and ApplyUpdate until a new check restores
                // WaitForDownload.
                Status.Stage = UpdateStages.Failed;
                Status.Completed = 0;
                Logger.Error(ex.StackTrace);
            }
            // Cleared on both paths, then the final stage is broadcast once.
            _updateManager = null;
            OnProgressUpdate(Status);
            return result;
        }

        /// <summary>
        /// Logs the cached update's package directory listing, the RELEASES file's creation time
        /// and each of its lines; every exception is swallowed so these diagnostics never stop an
        /// apply.
        /// </summary>
        private void DEBUG_DUMP_RELEASES(UpdateInfo updateInfo)
        {
            try
            {
                string[] myFiles = Directory.EnumerateFiles(_currentUpdateInfo.PackageDirectory).ToArray();
                foreach (var item in myFiles)
                {
                    Logger.Info(" f:" + item.ToString());
                }

                string relElasepath = Path.Combine(_currentUpdateInfo.PackageDirectory, "RELEASES");
                FileInfo finfo = new FileInfo(relElasepath);
                Logger.Info("RELEASES:" + finfo.CreationTime.ToShortTimeString() + " " + finfo.CreationTime.ToShortDateString());

                using (var sr = new StreamReader(new FileStream(relElasepath, FileMode.Open, FileAccess.Read)))
                {
                    while (true)
                    {
                        string? line = sr.ReadLine();
                        if (line == null)
                        {
                            break;
                        }
                        Logger.Info("    :" + line);
                    }
                };
            }
            catch
            {

            }
        }
        /// <summary>
        /// Runs only after DownloadUpdate without applyUpdate left the stage at WaitForApply.
        /// Applies the cached releases through the same feed, ending in Applied, or in Failed if
        /// ApplyReleases throws.
        /// </summary>
        public override async Task<bool> ApplyUpdate(Version? targetVersion)
        {
            if (_currentUpdateInfo == null || _currentSourceUrlIndex == -1)
            {
                Logger.Warning("Applying: Current Info is null - app must check for updates first");
                // This notice is a new UpdateStatus rather than the shared Status, so the shared
                // stage stays as it was.
                OnProgressUpdate(new UpdateStatus(UpdateStages.Applying, 0));
                return false;
            }
            if (Status.Stage != UpdateStages.WaitForApply || _updateManager != null)
            {
                Logger.Info("aply:skipped" + Status + " " + _currentUpdateInfo + " " + _updateManager);
                return false;
            }

            Status.Stage = UpdateStages.Applying;
            Status.Completed = 0;
            OnProgressUpdate(Status);


            try
            {
                using (_updateManager = new UpdateManager(UpdateSources[_currentSourceUrlIndex]))
                {
                    Logger.Info("update pkg dir:" + _currentUpdateInfo.PackageDirectory);
                    DEBUG_DUMP_RELEASES(_currentUpdateInfo);

                    string? strPath = await _updateManager.ApplyReleases(_currentUpdateInfo,
                                        (progress) =>
                                        {
                                            Status.Completed = progress;
                                            OnProgressUpdate(Status);
                                        });
                    Logger.Info("App update complete:" + strPath);
                    Status.Stage = UpdateStages.Applied;
                    Status.Completed = 0;
                    _updateManager.Dispose();
                }
            }
            catch (Exception ex)
            {
                string msg = "apl updte:" + ex.Message;
                Exception? inr = ex.InnerException;
                if (inr != null) msg += " inr:" + inr.Message;
                Status.Stage = UpdateStages.Failed;
                Status.Completed = 0;
                Logger.Error(msg);
            }

            _updateManager = null;
            OnProgressUpdate(Status);
            return true;
        }

        /// <summary>
        /// First-install hook: writes the ProgId and each file association; errors there are
        /// logged, and shortcuts are still created because that call lies outside the try.
        /// </summary>
        void OnInitialInstall(SemanticVersion? v, IAppTools tools)
        {
            Logger.Info($"Initial Install:{v}:{tools.AppDirectory} shortcuts for:{App.Name} {_updateManager?.Config.AppId}");
            try
            {
                Windows.Installer install = new Windows.Installer(App, Logger);
                install.Install();
                if (App.FileExtensions != null)
                {

                    foreach (string ext in App.FileExtensions)
                    {
                        install.FileAssociation(ext);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Info("Exception installing:" + e.Message);
            }
            EasyModeMixin.CreateShortcutForThisExe(tools, ShortcutLocation.StartMenu | ShortcutLocation.Desktop);
        }

        /// <summary>
        /// Removes the ProgId tree, the Start Menu and Desktop shortcuts and the uninstaller
        /// registry entry; unlike the install hook, nothing here is caught locally.
        /// </summary>
        void OnAppUninstall(SemanticVersion? v, IAppTools tools)
        {
            Logger.Info($"Uninstall:{v}:[{App.FullPath}] vs.[{tools.AppDirectory}]");

            Windows.Installer install = new Windows.Installer(App);
            install.Uninstall();

            EasyModeMixin.RemoveShortcutForThisExe(tools, ShortcutLocation.StartMenu | ShortcutLocation.Desktop);
            tools.RemoveUninstallerRegistryEntry();
        }

        /// <summary>
        /// Update hook: rewrites the extension associations and recreates shortcuts but does not
        /// call Install, so the ProgId keys stay as the install hook wrote them.
        /// </summary>
        void OnAppUpdate(SemanticVersion? v, IAppTools tools)
        {
            Logger.Info("OnAppUpdate:" + v);

            Windows.Installer install = new Windows.Installer(App, Logger);

            if (App.FileExtensions != null)
            {
                foreach (string ext in App.FileExtensions)
                {
                    install.FileAssociation(ext);
                }
            }


            EasyModeMixin.CreateShortcutForThisExe(tools, ShortcutLocation.StartMenu | ShortcutLocation.Desktop);
        }

        /// <summary>
        /// Logs the version, its release label and the first-run flag; no other action is taken on
        /// each run.
        /// </summary>
        void OnEveryRun(SemanticVersion? version, IAppTools tools, bool firstRun)
        {

            Logger.Info($"Updater {version} ({version.Release}), 1st:{firstRun}");

        }
        /// <summary>
        /// Drops the cached update and the busy marker, so DownloadUpdate and ApplyUpdate refuse to
        /// run until a new check.
        /// </summary>
        public override void Dispose()
        {
            _currentUpdateInfo = null;
            _updateManager = null;
        }
    }
}
