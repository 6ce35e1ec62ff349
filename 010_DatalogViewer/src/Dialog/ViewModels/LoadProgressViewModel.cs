/*
 * Shows a BackgroundWorker's progress in a dialog and closes the dialog when the worker finishes.
 * ProgressChanged events update Progress. On completion, the outcome is recorded in Error or
 * Result, the worker's events are unhooked, and then Ok or the base Cancel is called. The
 * overridden Cancel only asks the worker and the optional token source to stop; the completion
 * handler still decides how the dialog closes.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace DatalogViewer.Dialog.ViewModels
{
    public class LoadProgressViewModel : PritatiaDialogViewModel<object>, IDisposable
    {
        private CancellationTokenSource _cancelSource;
        private BackgroundWorker _worker;

        private string _description;

        /// <summary>
        /// Passes no token source and hides the cancel option.
        /// </summary>
        public LoadProgressViewModel(BackgroundWorker worker, string description) : this(worker, description, null, allowCancel: false) { }

        public LoadProgressViewModel(BackgroundWorker worker, string description, CancellationTokenSource cancelSrc, bool allowCancel = true) : base(DialogTypes.Infomation, "Example Motorsport Company")
        {
            _cancelSource = cancelSrc;
            _worker = worker;
            _worker.RunWorkerCompleted += OnWorkerCompleted;
            _worker.ProgressChanged += OnProgressChanged;
            ShowCancel = allowCancel;
            ProgressUnavailable = true;
            Description = description;

            // Starts false so that every completion path except success ends through the base
            // Cancel.
            Result = false;
        }



        /// <summary>
        /// Gets whether Cancel option is available
        /// </summary>
        public bool ShowCancel { get; }

        protected override void Cancel()
        {
            Description = "Cancelling ...";
            // CancelAsync throws InvalidOperationException when the worker does not support
            // cancellation, so that check guards the call.
            if (_worker.WorkerSupportsCancellation)
            {
                _worker.CancelAsync();
            }
            _cancelSource?.Cancel();
        }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        /// <summary>
        /// Gets whether Description should display under the progress bar
        /// </summary>
        public bool ProgressUnavailable { get; set; }

        private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Progress = e.ProgressPercentage;
        }

        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancellation is checked before e.Error, so a worker that fails after a cancel
            // request reports OperationCanceledException rather than its own error.
            if((_cancelSource != null && _cancelSource.IsCancellationRequested) || e.Cancelled)
            {
                Error = new OperationCanceledException();
            }
            else if(e.Error != null)
            {
                Error = e.Error;
            }
            else
            {
                Result = true;
            }
            // Unhooks the worker's events before closing, so later events from that worker no
            // longer reach this instance.
            Dispose();
            if(Result)
            {
                Ok();
            }
            else
            {
                base.Cancel();
            }
        }

        public Exception Error { get; private set; }

        private int _progress;
        /// <summary>
        /// Gets the current progress of the worker
        /// </summary>
        public int Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        #region IDisposable Support
        /// <summary>
        /// Makes repeated Dispose calls do nothing after the first one.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_worker != null)
                    {
                        _worker.RunWorkerCompleted -= OnWorkerCompleted;
                        _worker.ProgressChanged -= OnProgressChanged;
                    }
                    _worker = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
