/*
 * Abstract base for application updaters that holds the application, a logger, an ordered list of
 * update feed URLs, a shared status object and default versions. Subclasses implement checking,
 * downloading and applying. They report each change by passing the status to OnProgressUpdate,
 * which raises UpdateProgress.
 */
using Pritatia.Efi.App;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Pritatia.Efi.Logging;

namespace Pritatia.Efi.Apps
{
    public abstract class BaseAppUpdater : IApplicationInstaller
    {
        protected IInstallableApplication App { get; private set; }
        protected IPritatiaLogger Logger { get; private set; }

        protected List<string> UpdateSources { get; set; }
        public void AddUpdateSources(string url)
        {
            UpdateSources.Add(url);
        }


        public BaseAppUpdater(string updateSource, IInstallableApplication app, IPritatiaLogger logger)
        {
            // The constructor's source sits at index 0, which ClowdSquirrelAppUpdater.Start uses
            // alone; URLs added through AddUpdateSources are tried after it, in list order, by
            // CheckForUpdates.
            UpdateSources = new List<string> { updateSource };
            CurrentVersion = app.DefaultVersion;
            Status = new UpdateStatus(UpdateStages.Idle, 0);
            App = app;
            NextVersion = app.DefaultVersion;
            Logger = DebugLogger.SafeLogger(logger);
        }

        public abstract bool Start();
        public abstract bool IsUpdateable { get; }

        public event UpdateProgressHandler UpdateProgress;

        protected void OnProgressUpdate(UpdateStatus status)
        {
            UpdateProgress?.Invoke(status);
        }
        public virtual Version CurrentVersion { get; }
        public virtual Version? NextVersion { get; protected set; }
        /// <summary>
        /// Get-only, so one instance lasts for the updater's lifetime; subclasses change its Stage
        /// and Completed in place, and every UpdateProgress receiver gets that same object.
        /// </summary>
        public UpdateStatus Status { get; }
        public abstract Task<Version?> CheckForUpdates();
        public abstract Task<bool> DownloadUpdate(Version? targetVersion, bool applyUpdate = false);

        public abstract Task<bool> ApplyUpdate(Version? targetVersion);
        public abstract void Dispose();


    }
}
