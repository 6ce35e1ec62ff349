/*
 * Installs and updates the host application through Squirrel, moving one shared UpdateStatus
 * through its stages. Start runs at launch: it takes the app name and install path from the first
 * source, passes install, update, uninstall and first-run events to the handlers here, and settles
 * CurrentVersion. SetTargetApplication must supply the app before CheckForUpdates will run; the
 * check scans sources in order and keeps the first that has pending releases. DownloadUpdate, then
 * ApplyUpdate, act only on that source, and each accepts only the stage the previous step left.
 * While any step runs, _updateManager is set and the other steps refuse to start.
 */
using Squirrel;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.IO;
using System.Linq;
using System.Net;
using NuGet;
using Pritatia.Efi.App;

namespace Pritatia.Efi.Apps
{
    public class SquirrelAppUpdater : IApplicationInstaller, IDisposable, IInstallableApplication, INotifyUpdateProgress
    {
        /// <summary>
        /// Set by SetTargetApplication. While it is null, CheckForUpdates returns without checking;
        /// all logging in this class goes through its Logger.
        /// </summary>
        private IPritatiaApplication App { get; set; }

        public string Company { get; set; }
        public string Name { get; set; }

        public string FullPath { get; set; }
        public string[] FileExtensions { get; set; }
        /// <summary>
        /// Alias for CurrentVersion; setting it before Start keeps Start from replacing it with the
        /// installed version.
        /// </summary>
        public Version DefaultVersion { get => CurrentVersion; set => CurrentVersion = value; }
        public string VersionSuffix { get; set; }

        /// <summary>
        /// The given source becomes index 0, which is the only source Start uses; the status starts
        /// as NotBusy at 0.
        /// </summary>
        public SquirrelAppUpdater(string updateSource)
        {
            this.UpdateSources = new List<string>() { updateSource };
            CurrentVersion = null;
            _status = new UpdateStatus(UpdateStages.NotBusy, 0);

        }

        /// <summary>
        /// Passed as CheckForUpdate's first argument, Squirrel's flag for ignoring delta packages.
        /// </summary>
        private bool IgnoreDeltaUpdates = true;

        /// <summary>
        /// Only Company and FileExtensions are copied from the app; Start fills Name and FullPath.
        /// A null app fails the pattern match and leaves both unchanged.
        /// </summary>
        public void SetTargetApplication<T>(T app) where T : IPritatiaApplication, IInstallableApplication
        {
            App = app;

            if ((app as IInstallableApplication) is IInstallableApplication installable)
            {
                Company = installable.Company;
                FileExtensions = installable.FileExtensions;
            }
        }

        /// <summary>
        /// CheckForUpdates tries added sources in the order they were added, after the
        /// constructor's source.
        /// </summary>
        public void AddUpdateSources(string url)
        {
            this.UpdateSources.Add(url);
        }

        private List<string> UpdateSources { get; set; }
        public Version CurrentVersion { get; internal set; }
        public Version NextVersion { get; internal set; }
        public bool FirstRun { get; internal set; }
        public bool IsUpdateable => NextVersion != null && NextVersion > CurrentVersion;
        /// <summary>
        /// Index into UpdateSources of the source that reported pending releases; -1 means no check
        /// has succeeded, and DownloadUpdate and ApplyUpdate then refuse to run.
        /// </summary>
        int _currentSourceUrlIndex = -1;


        /// <summary>
        /// Result of the last successful check, reused by the download and apply steps.
        /// </summary>
        UpdateInfo _currentUpdateInfo = null;
        /// <summary>
        /// Non-null only while a step runs. Each public step refuses to start while it is set,
        /// which keeps the async steps from overlapping, and the install event handlers read it
        /// during Start.
        /// </summary>
        UpdateManager _updateManager = null;

        /// <summary>
        /// Call once at startup. Returns true when the manager for the first source was created and
        /// the events were handled without an exception.
        /// </summary>
        public bool Start()
        {
            bool bRetVal = false;

            bool assemblyBasedVersion = false;

            try
            {
                // The event handlers below read _updateManager, so HandleEvents must run inside
                // this block while the manager is alive.
                using (_updateManager = new UpdateManager(UpdateSources[0]))
                {


                    // FullPath is the entry executable's file name placed under Squirrel's root
                    // app directory.
                    var entryPath = Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly().Location);
                    string shortcutPath = Path.Combine(_updateManager.RootAppDirectory, entryPath);

                    Name = _updateManager.ApplicationName;
                    FullPath = shortcutPath;

                    // Callbacks in order: initial install, update, obsoleted (not handled),
                    // uninstall, first run.
                    SquirrelAwareApp.HandleEvents(
                        v => { OnInitialInstall(v); return; },
                        v => { OnAppUpdate(v); return; },
                         null,
                        v => { OnAppUninstall(v); return; },
                        () => { OnFirstRun(); return; });

                    // A version preset through DefaultVersion takes precedence over the installed
                    // one.
                    if (CurrentVersion == null)
                    {
                        CurrentVersion = SemanticToVersion(_updateManager.CurrentlyInstalledVersion());
                    }


                }
                bRetVal = true;

            }
            catch (Exception ex)
            {
                // On any failure the version comes from the calling assembly instead, and the log
                // line below reports ass?True.
                CurrentVersion = Assembly.GetCallingAssembly().GetName().Version;
                assemblyBasedVersion = true;

            }
            finally
            {
                if (CurrentVersion == null)
                {
                    CurrentVersion = SemanticToVersion(_updateManager.CurrentlyInstalledVersion());
                }

            }

            // Cleared so that CheckForUpdates, which skips while a manager is set, can run later.
            _updateManager = null;


            if (App != null)
            {
                App.Logger.Info($"SqrlUpdr:started:{CurrentVersion?.ToString()} ass?{assemblyBasedVersion.ToString()}");
            }

            return bRetVal;
        }

        /// <summary>
        /// Null maps to the entry assembly's version. Otherwise the NuGet converter is used, or
        /// else Major.Minor.Build with revision 0, so 2.1.5 becomes 2.1.5.0.
        /// </summary>
        private Version SemanticToVersion(SemanticVersion semantic)
        {
            if (semantic != null)
            {
                SemanticVersionTypeConverter converter = new SemanticVersionTypeConverter();
                if (converter.CanConvertTo(typeof(Version)))
                {
                    return (Version)converter.ConvertTo(semantic, typeof(Version));
                }
                else
                {
                    return new Version(semantic.Version.Major, semantic.Version.Minor, semantic.Version.Build, 0);
                }
            }
            else
            {
                return Assembly.GetEntryAssembly().GetName().Version;
            }
        }

        public event UpdateProgressHandler UpdateProgress;
        private UpdateStatus _status;

        /// <summary>
        /// The same mutable instance is updated in place by every step, and UpdateProgress passes
        /// this object each time.
        /// </summary>
        public UpdateStatus Status => _status;

        /// <summary>
        /// Returns the future version from the first source with pending releases, or null.
        /// </summary>
        public async Task<Version> CheckForUpdates()
        {
            // Skips when a result is already held and the stage is not ErrorCondition, when
            // another step is running, or when there is no app. After ErrorCondition a fresh check
            // is allowed.
            if ((_currentUpdateInfo != null && _status.Stage != UpdateStages.ErrorCondition) || _updateManager != null || App == null)
            {
                if (App != null)
                {
                    App.Logger.Info($"chkupd:skipped{Status?.ToString()} {_currentUpdateInfo?.ToString()} {_updateManager?.ToString()}");
                }

                // A skipped call still returns the cached future version when one is held.
                if (_currentUpdateInfo != null)
                {
                    return SemanticToVersion(_currentUpdateInfo.FutureReleaseEntry.Version);
                }
                else
                {
                    return null;
                }
            }

            _status.Stage = UpdateStages.Discovering;
            _status.Completed = 0;
            // Clearing the index and the info means that a failed or empty scan leaves
            // DownloadUpdate and ApplyUpdate refusing to run.
            this._currentSourceUrlIndex = -1;

            _currentUpdateInfo = null;

            Version nextVersion = null;

            string url = null;
            // The first source with pending releases wins: with sources A and B, if A reports zero
            // releases and B reports two, the index becomes 1.
            for (int i = 0; i < UpdateSources.Count; i++)
            {
                url = UpdateSources[i];

                try
                {
                    UpdateInfo updates = null;

                    using (_updateManager = new UpdateManager(url))
                    {
                        // Each progress report updates the shared status and raises UpdateProgress
                        // while the stage is Discovering.
                        updates = await _updateManager.CheckForUpdate(IgnoreDeltaUpdates, progress =>
                        {
                            _status.Completed = progress;
                            UpdateProgress?.Invoke(_status);
                        });


                        if (updates != null)
                        {
                            string msg = $"fnd updt src[{url}]:";
                            msg += updates.CurrentlyInstalledVersion != null ? $"{updates.CurrentlyInstalledVersion.Version}" : "UNKNWN";
                            msg += $" -> {(updates.FutureReleaseEntry != null ? $"{updates.FutureReleaseEntry.Version}" : "UNKNWN")}";


                            App.Logger.Info(msg);


                            // Release notes are only logged; a failure to fetch them does not stop
                            // the check.
                            try
                            {
                                var notes = updates.FetchReleaseNotes();

                                foreach (var item in notes.Keys)
                                {
                                    App.Logger.Warning($"{item.EntryAsString}:<{notes[item]}>");
                                }

                            }
                            catch (Exception ex)
                            {
                                this.App.Logger.Warning($"Fetching relnotes:{ex.Message}");
                            }

                            this.App.Logger.Info($"relcnt:{updates.ReleasesToApply.Count()}");

                            // A source that answers but has nothing to apply is passed over, and
                            // the loop moves on to the next one.
                            if (updates.ReleasesToApply.Count() > 0)
                            {
                                foreach (var rele in updates.ReleasesToApply)
                                {
                                    this.App.Logger.Info($"toappl:{rele.EntryAsString}");
                                }

                                _currentUpdateInfo = updates;
                                _currentSourceUrlIndex = i;
                                nextVersion = SemanticToVersion(_currentUpdateInfo.FutureReleaseEntry.Version);
                                // Leaving the using block here still disposes the manager.
                                break;
                            }

                        }
                        _updateManager.Dispose();
                    }
                }
                catch (System.Net.WebException ex)
                {
                    // A network failure is logged as a warning and the next source is tried.
                    this.App.Logger.Warning($"web ex fr:{url}:{ex.Message}");

                }
                catch (Exception ex)
                {
                    // Other failures are logged as errors, and the loop still continues.
                    this.App.Logger.Error($"chkn app fr:{url}:{ex.Message}");
                }

            }
            _updateManager = null;

            _status.Completed = 0;

            // Found releases advance the stage to DiscoverComplete and set NextVersion; otherwise
            // the stage returns to NotBusy and NextVersion keeps its earlier value.
            if (_currentUpdateInfo != null && this._currentSourceUrlIndex != -1)
            {
                this.NextVersion = nextVersion;
                _status.Stage = UpdateStages.DiscoverComplete;
            }
            else
            {
                _status.Stage = UpdateStages.NotBusy;
            }

            // Listeners get one final event that carries the resulting stage, with progress reset
            // to 0.
            UpdateProgress?.Invoke(_status);

            return nextVersion;

        }

        /// <summary>
        /// Downloads the pending releases from the source the check chose; when applyUpdate is set
        /// it also installs them and goes straight to Installed. Returns false only when a guard
        /// rejects the call; once started it returns true even after an error, so callers must read
        /// Status.Stage.
        /// </summary>
        public async Task<bool> DownloadUpdate(Version targetVersion, bool applyUpdate = false)
        {

            // No successful CheckForUpdates has run yet.
            if (_currentUpdateInfo == null || _currentSourceUrlIndex == -1)
            {
                this.App.Logger.Warning($"Downloading: currinfo null - app mst chk updts frst:{_currentSourceUrlIndex.ToString()}");
                return false;
            }

            // Requires the check to have ended at DiscoverComplete with no step running, so a
            // second download after Downloaded is rejected.
            if (_status.Stage != UpdateStages.DiscoverComplete || _updateManager != null || App == null)
            {
                if (App != null)
                {
                    App.Logger.Info($"dwnld:skipped{Status?.ToString()} {_currentUpdateInfo?.ToString()} {_updateManager?.ToString()}");
                }

                return false;
            }


            _status.Stage = UpdateStages.Downloading;
            _status.Completed = 0;


            try
            {

                using (_updateManager = new UpdateManager(UpdateSources[_currentSourceUrlIndex]))
                {
                    // When no releases are listed, nothing is downloaded and the stage stays
                    // Downloading.
                    if (_currentUpdateInfo.ReleasesToApply != null)
                    {

                        foreach (var rele in _currentUpdateInfo.ReleasesToApply)
                        {
                            App.Logger.Info($"dwnld:{rele.Version?.ToString()} {rele.EntryAsString}");
                        }

                        await _updateManager.DownloadReleases(_currentUpdateInfo.ReleasesToApply, progress =>
                       {
                           _status.Completed = progress;
                           UpdateProgress?.Invoke(_status);
                       });



                        // The stage becomes Installed once ApplyReleases returns, whatever value
                        // it returns; that value is only logged.
                        if (applyUpdate)
                        {
                            App.Logger.Info("applying ...");
                            _status.Stage = UpdateStages.Installing;
                            _status.Completed = 0;
                            UpdateProgress?.Invoke(_status);
                            var appliedOk = await _updateManager.ApplyReleases(_currentUpdateInfo, progress =>
                            {
                                App.Logger.Info($"aplng:{progress.ToString()}");
                                _status.Completed = progress;
                                UpdateProgress?.Invoke(_status);

                            });

                            App.Logger.Info($"applied:{appliedOk}");


                            _status.Stage = UpdateStages.Installed;
                            _status.Completed = 0;

                        }
                        else
                        {
                            _status.Stage = UpdateStages.Downloaded;
                            _status.Completed = 0;

                        }
                    }

                    _updateManager.Dispose();
                }
            }
            catch (Exception ex)
            {

                // Any failure sets ErrorCondition, which lets CheckForUpdates run again; the inner
                // exception's message is appended when there is one.
                var msg = $"dwnldn:{ex.Message}";

                var inr = ex.InnerException;

                if (inr != null)
                {
                    msg += $" inr:{inr.Message}";
                }

                App.Logger.Error(msg);
                _status.Stage = UpdateStages.ErrorCondition;
                _status.Completed = 0;

                App.Logger.Error(ex.StackTrace);
            }


            // Cleared on both paths so that later steps are not blocked.
            _updateManager = null;

            UpdateProgress?.Invoke(_status);
            return true;

        }

        /// <summary>
        /// Logs the files in the package directory and each line of its RELEASES file; every
        /// exception is swallowed, so this logging cannot stop an apply.
        /// </summary>
        private void DEBUG_DUMP_RELEASES(UpdateInfo updateInfo)
        {
            try
            {
                foreach (var f in Directory.EnumerateFiles(_currentUpdateInfo.PackageDirectory))
                {
                    App.Logger.Info($" f:{f.ToString()}");
                }

                string releasesName = Path.Combine(_currentUpdateInfo.PackageDirectory, "RELEASES");
                var fi = new FileInfo(releasesName);
                App.Logger.Info($"RELEASES:{fi.CreationTime.ToShortTimeString()} {fi.CreationTime.ToShortDateString()}");

                using (StreamReader releasesFile = new StreamReader(
                    new FileStream(releasesName, FileMode.Open, FileAccess.Read)))
                {
                    while (releasesFile.Peek() >= 0)
                    {
                        App.Logger.Info("    :" + releasesFile.ReadLine());
                    }

                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Installs releases that DownloadUpdate has already fetched. As in DownloadUpdate, it
        /// returns false only when a guard rejects the call, and true once installation was
        /// attempted, whether it failed or not.
        /// </summary>
        public async Task<bool> ApplyUpdate(Version targetVersion)
        {
            if (_currentUpdateInfo == null || _currentSourceUrlIndex == -1)
            {
                this.App.Logger.Warning("Applying: Current Info is null - app must check for updates first");
                // This event carries a new UpdateStatus, not the shared one, so Status stays
                // unchanged.
                this.UpdateProgress?.Invoke(new UpdateStatus(UpdateStages.Installing, 0));
                return false;
            }

            // Runs only from Downloaded. After DownloadUpdate with applyUpdate set, the stage is
            // already Installed, so this call is rejected.
            if (this.Status.Stage != UpdateStages.Downloaded || this._updateManager != null || this.App == null)
            {
                if (App != null)
                {
                    App.Logger.Info($"aply:skipped{Status?.ToString()} {_currentUpdateInfo?.ToString()} {_updateManager?.ToString()}");
                }
                return false;
            }


            _status.Stage = UpdateStages.Installing;
            _status.Completed = 0;
            UpdateProgress?.Invoke(_status);
            try
            {
                using (_updateManager = new UpdateManager(UpdateSources[_currentSourceUrlIndex]))
                {
                    this.App.Logger.Info("update pkg dir:" + _currentUpdateInfo.PackageDirectory);

                    DEBUG_DUMP_RELEASES(_currentUpdateInfo);

                    var appliedOk = await _updateManager.ApplyReleases(_currentUpdateInfo,
                     progress =>
                         {
                             this._status.Completed = progress;
                             UpdateProgress?.Invoke(_status);
                         }
                    );

                    this.App.Logger.Info("App update complete:" + appliedOk);

                    // As in DownloadUpdate, the result of ApplyReleases is only logged.
                    this._status.Stage = UpdateStages.Installed;
                    this._status.Completed = 0;

                    _updateManager.Dispose();
                }
            }
            catch (Exception ex)
            {
                var msg = $"apl updte:{ex.Message}";
                var inr = ex.InnerException;
                if (inr != null)
                {
                    msg += $" inr:{inr.Message}";
                }
                // A failure leaves ErrorCondition, so a new check can start.
                this._status.Stage = UpdateStages.ErrorCondition;
                this._status.Completed = 0;

                this.App.Logger.Error(msg);
            }


            this._updateManager = null;

            UpdateProgress?.Invoke(_status);
            return true;

        }

        /// <summary>
        /// Runs from HandleEvents inside Start, while _updateManager is alive. Installer errors,
        /// including a null FileExtensions, are only logged, and the shortcuts are still created
        /// afterwards.
        /// </summary>
        private void OnInitialInstall(Version v)
        {

            App.Logger.Info($"Initial Install:{v}:{this._updateManager.RootAppDirectory} shortcuts for:{this.Name} {this._updateManager.ApplicationName}");
            string entryPath;

            try
            {
                var inst = new Windows.Installer(this);


                inst.Install();

                foreach (var ext in FileExtensions)
                {
                    inst.FileAssociation(ext, true);
                }
            }
            catch (Exception x)
            {
                App.Logger.Info($"Exception installing:{x.Message}");
            }

            entryPath = Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly().Location);
            // Shortcuts go to the Start menu and the app root; the last argument is Squirrel's
            // update-only flag, false here and true in OnAppUpdate.
            this._updateManager.CreateShortcutsForExecutable(entryPath, ShortcutLocation.StartMenu | ShortcutLocation.AppRoot, false);
        }



        /// <summary>
        /// Nothing here is caught, so an exception from the installer or from shortcut removal ends
        /// this method early.
        /// </summary>
        private void OnAppUninstall(Version v)
        {
            App.Logger.Info($"Uninstall:{v}:{FullPath}");
            var inst = new Windows.Installer(this);
            inst.Uninstall();
            string entryPath = Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly().Location);
            this._updateManager.RemoveShortcutsForExecutable(entryPath, ShortcutLocation.StartMenu | ShortcutLocation.AppRoot);
            this._updateManager.RemoveUninstallerRegistryEntry();

        }


        /// <summary>
        /// Reapplies file associations after an update; with no try block, a null FileExtensions
        /// throws here.
        /// </summary>
        private void OnAppUpdate(Version v)
        {
            this.App.Logger.Info($"OnAppUpdate:{v}");
            var inst = new Windows.Installer(this);

            foreach (var ext in FileExtensions)
            {
                inst.FileAssociation(ext, true);
            }

            string entryPath = Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly().Location);

            this._updateManager.CreateShortcutsForExecutable(entryPath, ShortcutLocation.StartMenu | ShortcutLocation.AppRoot, true);

        }


        /// <summary>
        /// FirstRun stays false unless Squirrel reports a first run during Start.
        /// </summary>
        private void OnFirstRun()
        {
            App.Logger.Info("First Run - could rock a welcome screen.");

            FirstRun = true;

        }

        /// <summary>
        /// Drops the app, the held update info and the manager reference; with App null,
        /// CheckForUpdates then returns without checking.
        /// </summary>
        public void Dispose()
        {
            App = null;
            _currentUpdateInfo = null;
            _updateManager = null;
        }
    }


}
