/*
 * Drives the About dialog's update panel by turning the installer's check, download and install
 * progress into one visual state, from which the button caption, restart notice and version text
 * are derived. The constructor sets that state from the installer's already known next version.
 * When the installer also reports progress, the constructor subscribes to its events, starts a
 * check if the installer is idle or has failed, and replays its current status. Every progress
 * event is applied on the WPF dispatcher. Dispose, which Ok calls first, detaches the handler, and
 * once disposed the handler stops taking up new versions.
 */
using Prism.Commands;
using System;
using System.Windows.Input;
using Prism.Ioc;
using Pritatia.Efi;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Apps;
using Pritatia.Efi.App;
using Pritatia.Efi.UserSettings;
using DatalogViewer.ViewModels;
using System.Windows;

namespace DatalogViewer.Dialog.ViewModels
{
    public class AboutViewModel : PritatiaDialogViewModel<bool>, IDisposable
    {
        private AboutVisualStates _visualState;
        public AboutVisualStates VisualState
        {
            get { return _visualState; }
            // SetProperty returns true only on a real change, so CheckButtonText is re-announced
            // only then; ShowRestartNotice is raised at the end of each progress update instead.
            set { if (SetProperty(ref _visualState, value)) { RaisePropertyChanged("CheckButtonText"); } }
        }

        private string _stage;
        public string Stage
        {
            get { return _stage; }
            set { SetProperty(ref _stage, value); }
        }

        private bool _showUpdateButton = true;
        public bool ShowUpdateButton
        {
            get { return _showUpdateButton; }
            set { SetProperty(ref _showUpdateButton, value); }
        }

        private int _progress;
        public int Progress
        {
            get { return _progress; }
            set { SetProperty(ref _progress, value); }
        }

        private bool _updateAvailable;
        public bool UpdateAvailable
        {
            get { return _updateAvailable; }
            set { SetProperty(ref _updateAvailable, value); }
        }

        public bool ShowRestartNotice
        {
            // Derived with no backing field, so bindings refresh only when
            // RaisePropertyChanged("ShowRestartNotice") is called explicitly.
            get { return VisualState == AboutVisualStates.RestartRequiredState; }
        }

        public string Copyright { get; }

        public string Title { get; set; }

        public string ApplicationName { get; set; }

        public string LegalTitle { get; set; }

        public string CheckButtonText
        {
            get
            {
                // Both the unknown and error states offer a fresh check; for example a failed
                // download moves to UpdateErrorState and the button reads "Check for Updates"
                // again. Any state not listed yields an empty caption.
                switch (VisualState)
                {
                    case AboutVisualStates.UnknownState:
                    case AboutVisualStates.UpdateErrorState:
                        return "Check for Updates";
                    case AboutVisualStates.UpdateAvailableState:
                        return "Update";
                    case AboutVisualStates.UpdatingState:
                        return "Updating";
                    case AboutVisualStates.RestartRequiredState:
                        return "Restart";
                    case AboutVisualStates.DiscoveringState:
                        return "Checking";
                    default: return string.Empty;
                }
            }
        }


        public string CurrentVersion { get; set; }

        private Version _nextVersion;

        public string NextVersion
        {
            get { return _nextVersion?.ToString(3); }
        }

        private IApplicationInstaller _applicationUpdater;
        private IPritatiaLogger _logger;
        private ISettings _settings;

        public AboutViewModel(IApplicationInstaller installer, IContainerExtension container)
         : base(DialogTypes.Infomation, "Pritatia Performance Products")
        {
            this._applicationUpdater = installer;
            this._logger = container.Resolve<IPritatiaLogger>();
            this._settings = container.Resolve<ISettings>();

            this._nextVersion = installer.NextVersion;
            // A non-null NextVersion from the installer is the only sign here that an update
            // exists, and the initial state is chosen from it before any event arrives.
            this._updateAvailable = (this._nextVersion != null);
            this._visualState = _updateAvailable ? AboutVisualStates.UpdateAvailableState : AboutVisualStates.UnknownState;

            var info = container.Resolve<IPritatiaApplicationInformation>();

            ApplicationName = info.Product;
            Title = $"About {info.Product}";
            Copyright = $"{info.Copyright} {info.Company}";
            LegalTitle = info.Title ?? "";

            CurrentVersion = installer.CurrentVersion.ToString(3);

            UpdateCommand = new DelegateCommand(DoUpdate);
            CheckCommand = new DelegateCommand(DoCheckAsync);

            // The changelog command is borrowed from the shell view model when the main window is
            // bound to one; otherwise ChangeLogCommand stays null.
            if (Application.Current.MainWindow.DataContext is ApplicationShellViewModel shellViewModel)
                ChangeLogCommand = shellViewModel.ChangeLogCommand;

            if (installer is INotifyUpdateProgress notifier)
            {
                // Subscribing before starting a check lets status events raised by that check
                // reach this dialog.
                notifier.UpdateProgress += Notifier_UpdateProgress;

                // A new check starts only when no update work is in progress; DoCheckAsync is
                // async void, so it runs on without being awaited.
                if (notifier.Status.Stage == UpdateStages.Idle || notifier.Status.Stage == UpdateStages.Error)
                {
                    DoCheckAsync();
                }

                // The current status is replayed through the handler so the dialog shows an update
                // already under way when it opens.
                Notifier_UpdateProgress(notifier.Status);

            }
        }

        public ICommand CheckCommand { get; }

        public ICommand ChangeLogCommand { get; }

        private void OnSuccessfulInstall()
        {
            // Sets the shShwChgLog setting to true after an install completes; a failure is logged
            // rather than thrown, so it cannot interrupt the progress handler that calls this.
            try
            {
                _settings.Set("shShwChgLog", true);
            }
            catch (Exception e)
            {
                if (_logger != null)
                {
                    _logger.Error("rstn show chglog:" + e.Message);
                }
            }
        }

        private void Notifier_UpdateProgress(UpdateStatus status)
        {
            _logger.Info("abtVm prog:" + status?.ToString());

            // Invoke blocks the installer's calling thread until the UI thread has applied the
            // status.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Queued, Downloading and Installing all map to UpdatingState; the Stage text is
                // "Downloading" only for Downloading and "Installing" for the other two.
                if (status.Stage == UpdateStages.Idle) VisualState = AboutVisualStates.UnknownState;

                else if (status.Stage == UpdateStages.Checking)
                {
                    VisualState = AboutVisualStates.DiscoveringState;
                    Stage = "Checking";
                }

                else if (status.Stage == UpdateStages.UpdateAvailable)
                {
                    VisualState = AboutVisualStates.UpdateAvailableState;
                    UpdateAvailable = true;
                }

                else if (status.Stage == UpdateStages.Downloading || status.Stage == UpdateStages.Installing || status.Stage == UpdateStages.Queued)
                {
                    VisualState = AboutVisualStates.UpdatingState;
                    if (status.Stage == UpdateStages.Downloading) Stage = "Downloading";
                    else Stage = "Installing";
                }

                else if (status.Stage == UpdateStages.Installed)
                {
                    // After an install the update button is hidden and the restart state is shown.
                    ShowUpdateButton = false;
                    VisualState = AboutVisualStates.RestartRequiredState;
                    OnSuccessfulInstall();
                }

                else if (status.Stage == UpdateStages.Error) VisualState = AboutVisualStates.UpdateErrorState;

                try
                {
                    // The next version is taken from the installer the first time one appears,
                    // unless the dialog is already disposed; errors from reading it are swallowed
                    // so the progress and notice updates below still run.
                    if (_nextVersion == null && _applicationUpdater.NextVersion != null && !disposedValue)
                    {
                        _nextVersion = _applicationUpdater.NextVersion;
                        RaisePropertyChanged("NextVersion");
                    }
                }
                catch
                { /* Ignoring error */ }

                Progress = status.Completed;

                RaisePropertyChanged("ShowRestartNotice");
            });
        }

        private async void DoCheckAsync()
        {
            // The awaited result replaces _nextVersion; a null result leaves the visual state as
            // it was.
            _nextVersion = await _applicationUpdater.CheckForUpdates();

            if (_nextVersion != null)
                Application.Current.Dispatcher.Invoke(() =>
                {
                    VisualState = AboutVisualStates.UpdateAvailableState;
                    UpdateAvailable = true;
                    RaisePropertyChanged("NextVersion");
                });
        }
        public ICommand UpdateCommand { get; }

        internal async void DoUpdate()
        {
            // Downloads the version found by the last check or progress event; later state changes
            // reach the dialog only through Notifier_UpdateProgress.
            await _applicationUpdater.DownloadUpdate(_nextVersion, true);
        }

        protected override void Ok()
        {
            // Disposing first detaches the progress handler before the dialog closes, so later
            // installer events no longer reach this view model.
            Dispose();
            Selected = true;
            base.Ok();
        }

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeated calls harmless and is also read by the progress handler
            // to stop taking up new versions.
            if (!disposedValue)
            {
                if (_applicationUpdater is INotifyUpdateProgress notifier)
                {
                    notifier.UpdateProgress -= Notifier_UpdateProgress;
                }

                disposedValue = true;
            }
        }

        ~AboutViewModel()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Dispose has already done the cleanup, so the finalizer is suppressed.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
