/*
 * Drives the welcome panel. It loads the stored recent-log list into Recent and forwards open
 * requests from recent items, sample logs, dropped files and the view-data button to
 * ApplicationShellViewModel.ShowLogFile. Each forwarding method acts only when the application is
 * a DatalogViewerApplication whose main window's DataContext is that shell view model, and does
 * nothing otherwise. The recent list is kept in step with the "wlcm" circular stack in the user
 * database, which the shell also updates when a log opens.
 */
namespace DatalogViewer.ViewModels
{
    using Dialog.ViewModels;
    using Dialog.Views;
    using Pritatia.Efi;
    using Pritatia.Efi.Database;
    using Pritatia.Efi.Database.User;
    using Pritatia.Efi.Datalog;
    using Pritatia.Efi.Logging;
    using Pritatia.Efi.UserSettings;
    using Microsoft.Win32;
    using Models;
    using Prism.Commands;
    using Prism.Ioc;
    using Prism.Mvvm;
    using Prism.Services.Dialogs;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Input;

    public class WelcomeViewModel : BindableBase
    {
        private WelcomeVisualStates _visualState;
        private IContainerExtension _iocContainer;

        /// <summary>
        /// Set only by a drop. DoViewData reads element 0, and does nothing until a drop has stored
        /// at least one path.
        /// </summary>
        private string[] _droppedFiles;

        public WelcomeVisualStates VisualState
        {
            get => _visualState;
            set => SetProperty(ref _visualState, value);
        }
        /// <summary>
        /// Each stored entry is rebuilt with RecentLogItem.FromString. A failure while reading the
        /// stack is logged and leaves Recent empty or only partly filled. The visual state is set
        /// through the field, with a change notification raised by hand.
        /// </summary>
        public WelcomeViewModel(IContainerExtension container)
        {
            _iocContainer = container;
            // try to populate the recent datalog collection
            Recent = new ObservableCollection<RecentLogItem>();
            try
            {
                var stack = CircularStack.Get(container.Resolve<PritatiaUserDb>(), "wlcm");
                if (stack != null)
                {
                    foreach (var item in stack.Items)
                    {
                        Recent.Add(RecentLogItem.FromString(item.ToString()));
                    }
                }
            }
            catch (Exception ex)
            {
                var logger = container.Resolve<IPritatiaLogger>();
                logger?.Error($"bldng recnt:{ex.Message}");
            }

            ViewDataCommand = new DelegateCommand(DoViewData);
            NewLogCommand = new DelegateCommand(DoNewLog);
            OpenSampleLogCommand = new DelegateCommand<string>(DoOpenSampleLog);
            OpenRecentLogCommand = new DelegateCommand<RecentLogItem>(DoOpenRecentLog);
            RemoveRecentItemCommand = new DelegateCommand<RecentLogItem>(DoRemoveRecentItem);
            DatalogDropped = new DelegateCommand<DragEventArgs>(DoDatalogDropped);
            LoadedCommand = new DelegateCommand(OnLoaded);

            var settingsService = container.Resolve<ISettings>();
            _visualState = WelcomeVisualStates.WaitForFileState;
            RaisePropertyChanged(nameof(VisualState));
        }

        public ObservableCollection<object> Today { get; set; }

        public ObservableCollection<RecentLogItem> Recent { get; set; }
        public ICommand RemoveRecentItemCommand { get; }
        /// <summary>
        /// Removes the item from the on-screen list and from the stored stack.
        /// </summary>
        private void DoRemoveRecentItem(RecentLogItem log)
        {
            Recent.Remove(log);
            CircularStack stack = CircularStack.Get(_iocContainer.Resolve<PritatiaUserDb>(), "wlcm");
            stack?.Remove(log.ToString(true));
        }

        public ICommand OpenRecentLogCommand { get; }
        /// <summary>
        /// A missing file, a load error or any other exception makes the shell ask whether to drop
        /// the entry, and the finally block removes it only on Yes. Only the catch-all case also
        /// logs the error.
        /// </summary>
        private void DoOpenRecentLog(RecentLogItem log)
        {
            var remove = false;
            if (Application.Current is DatalogViewerApplication app)
            {
                if (app.MainWindow.DataContext is ApplicationShellViewModel vm)
                {
                    // The path is captured before the call so the error messages can show it.
                    var foundOnDisk = log.LocalSource;
                    try
                    {
                        vm.ShowLogFile(log.LocalSource);
                    }
                    catch (FileNotFoundException _)
                    {
                        remove = MessageBox.Show($"Couldn't find {foundOnDisk}. Remove from recent list?", "No File", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
                    }
                    catch (DatalogException de)
                    {
                        remove = MessageBox.Show($"Failed to load {foundOnDisk}. {de.Message}. Remove from recent list?", "Failed to Load", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
                    }
                    catch (Exception ex)
                    {
                        var logger = _iocContainer.Resolve<IPritatiaLogger>();
                        logger?.Error($"opening {log.ToString(true)}:{ex.Message}");
                        remove = MessageBox.Show($"Failed to load {log.Name}. Remove from recent list?", "Failed to Load", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
                    }
                    finally
                    {
                        if (remove)
                        {
                            DoRemoveRecentItem(log);
                        }
                    }
                }
            }
        }

        public ICommand OpenSampleLogCommand { get; }
        private void DoOpenSampleLog(string logPath)
        {
            if (Application.Current is DatalogViewerApplication app)
            {
                if (app.MainWindow.DataContext is ApplicationShellViewModel vm)
                {
                    // The sample name is joined to the relative SampleLogs folder, so it resolves
                    // against the current directory, the same folder the shell copies samples
                    // from.
                    vm.ShowLogFile(Path.Combine("SampleLogs", logPath));
                }
            }
        }

        public ICommand DatalogDropped { get; }
        /// <summary>
        /// Only file drops pass the string-array test; any other dropped data is ignored. Only the
        /// first file is opened: dropping a.hdl and b.hdl opens a.hdl and keeps both paths for
        /// DoViewData.
        /// </summary>
        private void DoDatalogDropped(DragEventArgs args)
        {
            if (Application.Current is DatalogViewerApplication app)
            {
                if (app.MainWindow.DataContext is ApplicationShellViewModel vm)
                {
                    if (args.Data.GetData(DataFormats.FileDrop) is string[] dropped)
                    {
                        // An empty drop still replaces the stored array with a zero-length one,
                        // and a later DoViewData on that array does nothing.
                        _droppedFiles = new string[dropped.Length];
                        if (dropped.Length > 0)
                        {
                            dropped.CopyTo(_droppedFiles, 0);
                            vm.ShowLogFile(_droppedFiles[0]);
                            VisualState = WelcomeVisualStates.WaitForFileState;
                        }
                    }
                }
            }
        }

        public ICommand ViewDataCommand { get; }
        /// <summary>
        /// Reopens the first path kept from the last drop, through the shell.
        /// </summary>
        internal void DoViewData()
        {
            if (Application.Current is DatalogViewerApplication app)
            {
                if (app.MainWindow.DataContext is ApplicationShellViewModel vm && _droppedFiles != null && _droppedFiles.Length > 0)
                {
                    vm.ShowLogFile(_droppedFiles[0]);
                    VisualState = WelcomeVisualStates.WaitForFileState;
                }
            }
        }
        public ICommand NewLogCommand { get; }
        internal void DoNewLog()
        {
            if (Application.Current is DatalogViewerApplication app)
            {
                if (app.MainWindow.DataContext is ApplicationShellViewModel vm)
                {
                    // Passes straight through to the shell's DoNewLog.
                    vm.DoNewLog();
                }
            }
        }

        public ICommand LoadedCommand { get; }
        /// <summary>
        /// Re-raises VisualState when the view loads, so a view that binds after the constructor's
        /// notification still picks up the current state.
        /// </summary>
        public void OnLoaded() => RaisePropertyChanged(nameof(VisualState));
    }
}
