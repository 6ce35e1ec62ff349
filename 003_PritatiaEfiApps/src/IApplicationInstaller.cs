/*
 * Defines the update contract: an installer reports progress as an UpdateStatus that carries a
 * stage and a completion figure, and raises it through UpdateProgress.
 */
using Pritatia.Efi.Logging;
using System;
using System.Threading.Tasks;

namespace Pritatia.Efi.Apps
{
    /// <summary>
    /// Stages normally run in order from Discovering through DiscoverComplete, Downloading,
    /// Downloaded and Installing to Installed; NotBusy is idle, and ErrorCondition marks a step
    /// that failed.
    /// </summary>
    public enum UpdateStages
    {
        NotBusy,
        ErrorCondition,
        Discovering,
        DiscoverComplete,
        Downloading,
        Downloaded,
        Installing,
        Installed
    }

    public delegate void UpdateProgressHandler(UpdateStatus status);

    public interface INotifyUpdateProgress
    {
        event UpdateProgressHandler UpdateProgress;
        UpdateStatus Status { get; }
    }

    /// <summary>
    /// Observable pair of stage and progress. Setters raise PropertyChanged only when the value
    /// actually changes, so a repeated progress report with the same number raises nothing.
    /// </summary>
    public class UpdateStatus : BaseModel
    {

        public UpdateStatus(UpdateStages stage, int progress)
        {
            _stage = stage;
            _completed = progress;
        }
        private UpdateStages _stage;

        public UpdateStages Stage
        {
            get { return _stage; }
            set
            {
                if (_stage != value)
                {
                    _stage = value;
                    RaisePropChanged();
                }
            }
        }

        private int _completed = 0;
        public int Completed
        {
            get { return _completed; }
            set
            {
                if (_completed != value)
                {
                    _completed = value;
                    RaisePropChanged();
                }
            }
        }

        /// <summary>
        /// Formats the stage and the progress, for example Downloading:40.
        /// </summary>
        public override string ToString()
        {
            return string.Format($"{_stage}:{_completed}");
        }

    }

    public interface IApplicationInstaller
    {
        /// <summary>
        /// The constraint ensures that the target can both log and describe itself for
        /// installation.
        /// </summary>
        void SetTargetApplication<T>(T app) where T : IPritatiaApplication, IInstallableApplication;

        Version CurrentVersion { get; }
        Version NextVersion { get; }
        Task<Version> CheckForUpdates();
        Task<bool> DownloadUpdate(Version targetVersion, bool applyUpdate = false);
        Task<bool> ApplyUpdate(Version targetVersion);

    }

}
