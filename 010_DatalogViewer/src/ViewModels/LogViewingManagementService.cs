/*
 * Tracks the open datalogs and their views, and drives the commands that act on the selected one.
 * Each open log is a LogUxTrilogy that ties its view model to a chart view in ContentRegion, whose
 * host TabControl sets the tab indices, and to a channel view in ChannelsRegion. OpenLog loads a
 * log on a BackgroundWorker behind a modal progress dialog, then builds the views on the UI
 * thread; CloseLog tears them down. SelectedTabIndex maps the active tab back to its log, shows
 * only that log's channel view and re-checks the toolbar commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Threading;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Commands;
using DatalogViewer.Models;
using Pritatia.Efi.Apps;
using Pritatia.Efi.App;
using Pritatia.Efi.Datalog.Charts.Views;
using DatalogViewer.Views;
using DatalogViewer.Dialog.ViewModels;
using Pritatia.Efi.UserSettings;
using Pritatia.Efi.Shell.Dialogs;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Charts;
using Pritatia.Efi.Charts.Views;
using DatalogViewer.ViewModels.Compare;
using System.Windows.Threading;
using System.Windows.Input;
using Pritatia.Efi.Datalog;
using Pritatia.Efi.Datalog.Charts;
using Pritatia.Efi.Datalog.Charts.Preferences;
using System.IO;

namespace DatalogViewer.ViewModels
{
    public class LogViewingManagementService : BindableBase
    {
        private IContainerExtension _iocContainer;
        private IRegionManager _regionManager;
        /// <summary>
        /// One entry per open log, in opening order; OpenLog refuses a new non-comparison log once
        /// five entries exist.
        /// </summary>
        private List<LogUxTrilogy> _logTrilogy;
        private readonly IPritatiaLogger _loggger;
        /// <summary>
        /// -1 means no tab is selected, and SelectedLog returns null in that state.
        /// </summary>
        private int _selectedTabIndex;
        /// <summary>
        /// Set only while OpenLog waits on its progress dialog. UIOpenLog does nothing unless this
        /// is non-null and not cancelled, so clearing it after the dialog closes stops late view
        /// creation.
        /// </summary>
        private BackgroundWorker _chartLoadingContext = null;

        public bool LogsAvailable { get { return _logTrilogy.Count > 0; } }

        /// <summary>
        /// True when any open log is a ComparisonViewModel; change notification comes from
        /// CloseLog, and from UIOpenLog when the added log reports Comparing.
        /// </summary>
        public bool Comparing { get
        {
                foreach (var logSet in _logTrilogy)
                {
                    if (logSet._log is ComparisonViewModel) return true;
                }
                return false;
            }
        }

        public ObservableCollection<BaseLogViewViewModel> OpenLogs
        {
            // Builds a new collection on every read, so callers get a snapshot that later opens or
            // closes do not update.
            get {
                var logs = new ObservableCollection<BaseLogViewViewModel>();
                foreach (var logSet in _logTrilogy)
                {
                    logs.Add(logSet._log as BaseLogViewViewModel);
                }
                return logs;
            }
        }

        public IChartSettings ChartSettings { get; }

        public event EventHandler SelectedLogUpdated;

        public LogViewingManagementService(IContainerExtension container, IRegionManager regionManager)
        {
            _viewColColWidth = GridLength.Auto;
            _iocContainer = container;
            _regionManager = regionManager;
            _logTrilogy = new List<LogUxTrilogy>(5);
            _loggger = _iocContainer.Resolve<IPritatiaLogger>();
            var settings = _iocContainer.Resolve<ISettings>();
            ChartSettings = new ChartSettings(settings);
            // Registering the instance makes later container resolutions of IChartSettings return
            // this same object, which is also passed to every DetailSummaryChartView.
            _iocContainer.RegisterInstance<IChartSettings>(ChartSettings);
            _selectedTabIndex = -1;

            ChartVisibleCommand = new DelegateCommand<object>(OnChartVisiableToggle);

            SetAutomaticCommand = new DelegateCommand(SetStartAutomatic,
                                                () => LogsAvailable);
            // Trim and zero-time commands share CanTrim; DelegateCommand does not re-query by
            // itself, so RefreshToolbarButtons must run whenever their inputs change.
            SetStartCommand = new DelegateCommand(SetStart, CanTrim);
            SetEndCommand = new DelegateCommand(SetEnd, CanTrim);
            SetZeroTimeCommand = new DelegateCommand(DoSetZeroTime, CanDoZeroTime);


            ResetViewSizingCommand = new DelegateCommand(OnResetSizing);
            RefreshCommand = new DelegateCommand(DoRefresh, ()=>LogsAvailable);
            // Properties are offered only for a selected log that is not a comparison.
            PropertiesCommand = new DelegateCommand(DoProperties, () =>
            {
                bool comparing = (SelectedLog is ComparisonViewModel);
                return SelectedLog != null && (!comparing);
            });
        }

        private GridLength _viewColColWidth;

        public BaseLogViewViewModel SelectedLog
        {
            // Finds the TabControl hosting the first ContentRegion view, reads the item at
            // _selectedTabIndex and matches it by reference against each trilogy's chart view. An
            // exception from that lookup, such as an index past the item count, is logged and
            // gives null, as do a non-chart tab or no match.
            get {
                if (_selectedTabIndex > -1)
                {
                    var x = _regionManager.Regions["ContentRegion"].Views.FirstOrDefault() as FrameworkElement;
                    if (x!=null && x.Parent is TabControl tabControl)
                    {
                        try
                        {
                            if (_selectedTabIndex >= 0)
                            {
                                if (tabControl.Items.GetItemAt(_selectedTabIndex) is DetailSummaryChartView chartView)
                                {
                                    for (int i = 0; i < _logTrilogy.Count; i++)
                                    {
                                        if (chartView == _logTrilogy[i]._chartView)
                                        {
                                            return _logTrilogy[i]._log as BaseLogViewViewModel;
                                        }
                                    }
                                } 
                            } 
                        } catch (Exception )
                        {
                            _loggger.Warning($"{_logTrilogy}:{_selectedTabIndex}:{tabControl.SelectedIndex}");
                        }
                    }
                } 
                return null;
            }
        }

        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                // The rest runs only on a real change, since SetProperty returns false for an
                // equal value.
                if (SetProperty(ref _selectedTabIndex, value))
                {
                    if (_selectedTabIndex > -1)
                    {
                        var contentRegion = _regionManager.Regions["ContentRegion"];
                        var channelRegion = _regionManager.Regions["ChannelsRegion"];
                        object selectedView = null;
                        var x = contentRegion.Views.FirstOrDefault() as FrameworkElement;
                        if (x is FrameworkElement frameworkElement && frameworkElement.Parent is TabControl tabControl)
                        {
                            if (tabControl.Items.GetItemAt(_selectedTabIndex) is DetailSummaryChartView chartView) selectedView = chartView;
                        }
                        // selectedView stays null when the tab is not a chart view, and then every
                        // channel view is deactivated and collapsed.
                        foreach (var logSet in _logTrilogy)
                        {
                            var vis = Visibility.Visible;
                            // The channel view paired with the selected chart stays active and
                            // visible; the others are deactivated and collapsed so one log's
                            // channels show at a time.
                            if (logSet._chartView == selectedView)
                            {
                                channelRegion.Activate(logSet._viewCollectionView);
                            }
                            else
                            {
                                channelRegion.Deactivate(logSet._viewCollectionView);
                                vis = Visibility.Collapsed;
                            }
                            if (logSet._viewCollectionView is FrameworkElement viewElement)
                            {
                                viewElement.Visibility = vis;
                            }
                            SelectedLogUpdated?.Invoke(this, EventArgs.Empty);
                        }
                    }
                    // Runs for any change, including to -1, so commands disable when nothing is
                    // selected.
                    RefreshToolbarButtons();
                }
            }
        }

        /// <summary>
        /// Returns the chart view at a tab index, or null when no TabControl hosts the region, the
        /// index is out of range, or the tab holds another view type.
        /// </summary>
        private DetailSummaryChartView FindChart(int index)
        {
            DetailSummaryChartView chartView = null;
            var x = _regionManager.Regions["ContentRegion"].Views.FirstOrDefault() as FrameworkElement;
            if (x is FrameworkElement frameworkElement && frameworkElement.Parent is TabControl tabControl)
            {
                if (index > -1 && index < tabControl.Items.Count)
                {
                    chartView = tabControl.Items.GetItemAt(index) as DetailSummaryChartView;
                }
            }
            return chartView;
        }

        /// <summary>
        /// Matches the chart view by reference; an unknown view changes nothing beyond the command
        /// refresh and the Comparing notification.
        /// </summary>
        public void CloseLog(Object view)
        {
            var channelRegion = _regionManager.Regions["ChannelsRegion"];
            var contentRegion = _regionManager.Regions["ContentRegion"];
            foreach (var logSet in _logTrilogy)
            {
                if (logSet._chartView == view)
                {
                    // Removing from the list being enumerated is only valid because the loop
                    // breaks right after; going on would make the enumerator throw.
                    _logTrilogy.Remove(logSet);
                    if (logSet._chartView is FrameworkElement fe)
                    {
                        //Per perf, nuke the data context for sure
                        fe.DataContext = null;
                        //and if it needs cleanup dispose of it
                        if (fe is IDisposable disp)
                        {
                            disp.Dispose();
                        }
                    }
                    // The channel view, the handler added in UIOpenLog and the chart view are
                    // released before the view model itself is disposed last.
                    channelRegion.Remove(logSet._viewCollectionView);
                    logSet._log.PropertyChanged -= LogInstancePropertyChanged;
                    contentRegion.Remove(view);
                    //Now dispose of the view model
                    logSet._log.Dispose();
                    break;
                }
            }
            RefreshToolbarButtons();
            RaisePropertyChanged(nameof(Comparing));
        }

        public BaseLogViewViewModel OpenLogFile(FileInfo fileSystemDatalog)
        {
            // The file's full path becomes an absolute Uri that FileDatalogViewModel hands to its
            // ChartData.
            var logVm = new FileDatalogViewModel(new Uri(fileSystemDatalog.FullName), _iocContainer);
            return OpenLog(logVm);
        }

        public BaseLogViewViewModel OpenLog(BaseLogViewViewModel logVm)
        {
            // Comparison view models bypass the five-log limit; the limit error goes through
            // HandleLoadComplete, which shows its message and returns null.
            if (_logTrilogy.Count >= 5 && !(logVm is Compare.ComparisonViewModel))
            {
                return HandleLoadComplete(false, new AppContraintException("Maximum logs already opened"), logVm);
            }
            var result = false;
            IDialogService dialogService = _iocContainer.Resolve<IDialogService>();

            // A new worker per call; LoadLog runs on it with the log and a cancellation token that
            // the progress view model also holds.
            _chartLoadingContext = new BackgroundWorker();
            _chartLoadingContext.WorkerSupportsCancellation = true;
            _chartLoadingContext.DoWork += LoadLog;
            var cancelSource = new CancellationTokenSource();
            var loadViewModel = new LoadProgressViewModel(_chartLoadingContext, "Loading " + logVm.Primary.SourceDescription + " ...", cancelSource, true);
            var loadArg = new LogLoadArg(logVm, cancelSource.Token);
            _chartLoadingContext.RunWorkerAsync(loadArg);
            // ShowDialog blocks until the progress dialog closes; a null result counts as failure.
            result = dialogService.ShowDialog(loadViewModel) ?? false;

            // After the dialog closes, the handler is detached and the worker reference cleared,
            // which makes any pending UIOpenLog step return early.
            _chartLoadingContext.DoWork -= LoadLog;
            _chartLoadingContext = null;
            ViewCollectionRegionWidth = GridLength.Auto;
            // The error kept by the progress view model decides what is shown; success returns the
            // same view model that was passed in.
            return HandleLoadComplete(result, loadViewModel.Error, logVm);
        }

        /// <summary>
        /// Carries the view model and cancellation token from OpenLog to LoadLog through the
        /// worker's argument.
        /// </summary>
        internal class LogLoadArg
        {
            internal BaseLogViewViewModel Log;
            internal CancellationToken CancelToken;
            internal LogLoadArg(BaseLogViewViewModel l, CancellationToken t)
            {
                Log = l;
                CancelToken = t;
            }
        }

        /// <summary>
        /// Returns logVm only for a true result with no exception; otherwise logs and returns null.
        /// Cancellation closes silently, an AppException that is not a DatalogException shows its
        /// own message, and anything else shows the generic failure text.
        /// </summary>
        private BaseLogViewViewModel HandleLoadComplete(bool result, Exception ex, BaseLogViewViewModel logVm)
        {
            if (result && ex == null)
            {
                return logVm;
            }

            _loggger.Warning($"ldng:{logVm}:{result}:{"ex"}:{ex?.ToString()}:{ex?.Message}");
            bool showError = true;
            string errorMessage = "Failed to load datalog!";
            if (ex != null)
            {
                if (ex is OperationCanceledException)
                {
                    showError = false;
                }
                else if (!(ex is Pritatia.Efi.Datalog.DatalogException) && ex is AppException appEx)
                {
                    errorMessage = appEx.Message;
                }
            }
            if (showError)
            {
                MessageBox.Show(errorMessage);
            }
            return null;
        }

        /// <summary>
        /// Only a FileDatalogViewModel with no LastCollection is changed: its source is found from
        /// the file's local path, and the first default chart collection for that product is
        /// assigned. No match leaves it null, and lookup errors are logged, not thrown, so loading
        /// goes on.
        /// </summary>
        private void CheckCollection(BaseLogViewViewModel log)
        {
            if (log.LastCollection == null)
            {
                if (log is FileDatalogViewModel fileDatalog)
                {
                    try
                    {
                        IViewManagementService pluginContext = _iocContainer.Resolve<IViewManagementService>();
                        var srcId = Datalog.GetSource(fileDatalog.Primary.SourceUri.LocalPath);
                        if (srcId != null)
                        {
                            var defs = pluginContext.GetDefaultCollections<ChartViewCollection>(new[] { srcId.Product });
                            if (defs.Length > 0)
                            {
                                log.LastCollection = defs[0];
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _loggger.Error($"fndn a coll for {log}:{ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread: the collection check and the cancellable Load happen there,
        /// and view building is handed to UIOpenLog on the UI thread. Dispatcher.Invoke is
        /// synchronous, so the worker ends only after that building finishes or returns early.
        /// </summary>
        private void LoadLog(Object sender, DoWorkEventArgs e)
        {
            Prism.Regions.IRegion contentRegion;
            Prism.Regions.IRegion channelRegion;
            object arg = e.Argument;
            // Any other argument type makes the worker do nothing.
            if (arg is LogLoadArg args)
            {
                contentRegion = _regionManager.Regions["ContentRegion"];
                channelRegion = _regionManager.Regions["ChannelsRegion"];
                CheckCollection(args.Log);
                args.Log.Load(args.CancelToken);
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    UIOpenLog(args.Log, contentRegion, channelRegion, false);
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                        new Action(() => UIOpenLog(args.Log, contentRegion, channelRegion, true)));
                }
            }
        }

        /// <summary>
        /// Makes each toolbar command re-run its can-execute check; selection time and comparing
        /// state feed CanTrim, so this follows tab changes, closes and any property change on an
        /// open log.
        /// </summary>
        private void RefreshToolbarButtons()
        {
            SetAutomaticCommand.RaiseCanExecuteChanged();
            SetStartCommand.RaiseCanExecuteChanged();
            SetEndCommand.RaiseCanExecuteChanged();
            SetZeroTimeCommand.RaiseCanExecuteChanged();
            ((DelegateCommand)PropertiesCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        private void UIOpenLog(BaseLogViewViewModel logVm, Prism.Regions.IRegion contentRegion, Prism.Regions.IRegion channelRegion, bool dispatching)
        {
            // Returns at once if the loading dialog has already closed or cancellation was
            // requested.
            if (_chartLoadingContext != null && !_chartLoadingContext.CancellationPending)
            { 
                var viewCollection = _iocContainer.Resolve<ViewCollection>();
                var detailSummaryChartView = new DetailSummaryChartView(ChartSettings);
                // When called from the worker through the dispatcher, the worker reference and
                // cancellation are checked again between steps, so a load cancelled midway stops
                // adding views.
                if (dispatching)
                {
                    Dispatcher.Yield();
                    if (_chartLoadingContext == null || _chartLoadingContext.CancellationPending) return;
                }
                viewCollection.DataContext = new ViewCollectionViewModel(logVm, _iocContainer);
                if (dispatching)
                {
                    Dispatcher.Yield();
                    if (_chartLoadingContext == null || _chartLoadingContext.CancellationPending) return;
                }
                detailSummaryChartView.DataContext = logVm;
                // The trilogy is recorded before the views join the regions, so it is already in
                // the list when the chart reaches the TabControl and SelectedLog looks it up.
                _logTrilogy.Add(new LogUxTrilogy(logVm, detailSummaryChartView, viewCollection));
                if (logVm.Comparing)
                {
                    RaisePropertyChanged(nameof(Comparing));
                }   
                if (dispatching)
                {
                    Dispatcher.Yield();
                    if (_chartLoadingContext == null || _chartLoadingContext.CancellationPending) return;
                }
                channelRegion.Add(viewCollection);
                contentRegion.Add(detailSummaryChartView);
                if (dispatching)
                {
                    Dispatcher.Yield();
                    if (_chartLoadingContext == null || _chartLoadingContext.CancellationPending) return;
                }
                channelRegion.Activate(viewCollection);
                contentRegion.Activate(detailSummaryChartView);
                if (dispatching)
                {
                    Dispatcher.Yield();
                    if (_chartLoadingContext == null || _chartLoadingContext.CancellationPending) return;
                }
                // Subscribing last makes any property change of the log refresh the toolbar
                // commands; CloseLog removes this handler.
                logVm.PropertyChanged += LogInstancePropertyChanged;
            }
        }

        private void LogInstancePropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            RefreshToolbarButtons();
        }

        public GridLength ViewCollectionRegionWidth
        {
            get { return _viewColColWidth; }
            set {
                // Notifies only on an actual change; OpenLog and ResetViewSizingCommand set it
                // back to Auto.
                if (!(_viewColColWidth.Equals(value)))
                {
                    _viewColColWidth = value;
                    RaisePropertyChanged("ViewCollectionRegionWidth");
                }
            }
        }

        public ICommand RefreshCommand { get; }
        private void DoRefresh()
        {
            BaseLogViewViewModel selectedLog = SelectedLog;
            if (selectedLog != null)
            {
                double startTimeSeconds = selectedLog.RangeStartTime;
                double endTimeSeconds = selectedLog.RangeEndTime;
                // Statistics are refreshed only when both range bounds are numbers; a NaN bound
                // makes the command do nothing.
                if (double.IsNaN(startTimeSeconds) || double.IsNaN(endTimeSeconds)) return;
                selectedLog.RefreshStatistics();
            }
        }

        public ICommand ResetViewSizingCommand { get; }
        private void OnResetSizing()
        {
            ViewCollectionRegionWidth = GridLength.Auto;
        }

        /// <summary>
        /// Orders chart tabs: a comparison view sorts before others, then views sort by Primary
        /// index. For example, indices 2 and 0 give 2, placing x after y. The same view, or
        /// arguments that are not chart views, compare equal.
        /// </summary>
        public static int ChartViewCompare(Object x, Object y)
        {
            if(x is DetailSummaryChartView viewX)
            {
                if (y is DetailSummaryChartView viewY && viewX!=viewY)
                {
                    if (viewX.DataContext is ComparisonViewModel)
                    {
                        return -1;
                    }
                    if (viewY.DataContext is ComparisonViewModel)
                    {
                        return 1;
                    }
                    if (viewX.DataContext is IChartDisplayContext x1 &&
                        viewY.DataContext is IChartDisplayContext y1)
                    {
                        return x1.Primary.Index - y1.Primary.Index;
                    }
                }
            }
            return 0;
        }

        public DelegateCommand<Object> ChartVisibleCommand { get; private set; }
        public void OnChartVisiableToggle(Object chartItem)
        {
        }

        public DelegateCommand SetAutomaticCommand { get; }
        public void SetStartAutomatic()
        {
            BaseLogViewViewModel selectedLog = SelectedLog;
        }

        public DelegateCommand SetStartCommand { get; }
        public void SetStart()
        {
            BaseLogViewViewModel selectedLog = SelectedLog;
            if (selectedLog != null)
            {
                // The selected chart time in seconds is converted to log milliseconds; a start of
                // 1000 ms and a point at 6500 ms prompt to delete 5.5 seconds.
                double deleteStartMs = selectedLog.Primary.FromChartTimeSeconds(selectedLog.SelectedTime);
                var answer = MessageBox.Show($"Delete {(deleteStartMs - selectedLog.Primary.StartTimeMs) / 1000.0} seconds of data from the start (LEFT of selected point)?", 
                            "Delete Confirmation", MessageBoxButton.YesNo);
                if (answer == MessageBoxResult.Yes)
                {
                    selectedLog.Primary.SetStartPoint(deleteStartMs);
                }
            }
        }

        public DelegateCommand SetEndCommand { get; }
        public void SetEnd()
        {
            BaseLogViewViewModel selectedLog = SelectedLog;
            if (selectedLog != null)
            {
                double deleteStartMs = selectedLog.Primary.FromChartTimeSeconds(selectedLog.SelectedTime);
                // An end of 20000 ms with the point at 6500 ms prompts to delete 13.5 seconds.
                var answer = MessageBox.Show($"Delete {(selectedLog.Primary.EndTimeMs - deleteStartMs) / 1000.0} seconds of data from the end (RIGHT of selected point)?", 
                            "Delete Confirmation", MessageBoxButton.YesNo);
                if (answer == MessageBoxResult.Yes)
                {
                    selectedLog.Primary.SetEndPoint(deleteStartMs);
                }
            }
        }

        /// <summary>
        /// Trimming needs an open log, a selected log, a selected time that is not NaN and a log
        /// that is not comparing.
        /// </summary>
        private bool CanTrim()
        {
            if (LogsAvailable)
            {
                BaseLogViewViewModel selectedLog = SelectedLog;
                if (selectedLog != null)
                    return !Double.IsNaN(selectedLog.SelectedTime) && !selectedLog.Comparing;
            }
            return false;
        }

        public DelegateCommand SetZeroTimeCommand { get; }
        private bool CanDoZeroTime()
        {
            return CanTrim();
        }
        private void DoSetZeroTime()
        {
            if (LogsAvailable)
            {
                BaseLogViewViewModel selectedLog = SelectedLog;
                if (selectedLog != null)
                {
                    if (!double.IsNaN(selectedLog.SelectedTime))
                    {
                        if (MessageBox.Show("Set zero time to " + selectedLog.SelectedTime, "Zero Time",
                            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            selectedLog.Primary.FromChartTimeSeconds(selectedLog.SelectedTime);
                            // Adds the selected time in milliseconds to the current offset and
                            // clamps below at zero: an offset of 2000 ms with 1.25 s gives 3250,
                            // while -3.5 s gives -1500, stored as 0.
                            long offsetMs = (long)(selectedLog.Primary.ZeroTimeOffsetMs + (selectedLog.SelectedTime * 1000.0));
                            if (offsetMs < 0) offsetMs = 0;
                            selectedLog.Primary.ZeroTimeOffsetMs = (uint)offsetMs;          
                        }
                    }
                }
            }
        }

        public ICommand PropertiesCommand { get; }
        private void DoProperties()
        {
            // Does nothing when there is no selection or no dialog service resolves.
            BaseLogViewViewModel selectedLog = SelectedLog;
            if (selectedLog != null)
            {
                IDialogService dialogService = _iocContainer.Resolve<IDialogService>();
                if (dialogService != null)
                {
                    var viewModel = new LogPropertiesViewModel(selectedLog, _iocContainer);
                    dialogService.ShowDialog(viewModel);
                }
            }
        }
    }
}
