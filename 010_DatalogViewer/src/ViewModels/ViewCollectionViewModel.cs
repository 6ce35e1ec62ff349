/*
 * Drives the channel region of a log or comparison. It lists the chart view collections available
 * for the log's products, turns each view of the selected collection into a channel view model,
 * and hands those views to the log as its Filter. Changing SelectedChartViewCollection clears the
 * current views, records the choice as the log's LastCollection and builds new ones; a progress
 * dialog is shown except during construction. When no views are built, a
 * ZeroFilterChannelViewViewModel with a null Filter takes their place, and this is also how
 * showing all channels works. The rest handles check-all state, the mutually exclusive statistics
 * and range panes, nudging comparison traces and drag-and-drop reordering of views.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DatalogViewer.Dialog.ViewModels;
using DatalogViewer.ViewModels.Compare;
using GongSolutions.Wpf.DragDrop;
using Pritatia.Efi.Datalog.Charts;
using Pritatia.Efi.Datalog.Charts.Preferences;
using Pritatia.Efi.Datalog.Charts.Views;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Sdk;
using Pritatia.Efi.Shell.Dialogs;
using Pritatia.Efi.UserSettings;
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using System.Collections.ObjectModel;

namespace DatalogViewer.ViewModels
{
    public class ViewCollectionViewModel : BindableBase, IDropTarget
    {
        /// <summary>
        /// Shared counter that numbers each instance for the ToString text written to logs.
        /// </summary>
        static int ObjId = 0;
        int _objId;
        protected IViewManagementService _viewManager;
        protected IPreferenceService _prefService;
        protected ISettings _userSettings;
        protected BaseLogViewViewModel _logVm;
        protected IContainerExtension _iocContainer;
        private BackgroundWorker _prefLoadingContext;
        private ChartViewCollection _selectedChartViewCollection = null;
        /// <summary>
        /// While true, assignments to SelectedChartViewCollection only store the value, and
        /// BuildCollectionViews skips its empty-region fallback.
        /// </summary>
        private bool _refreshingChannelRegion = false;
        /// <summary>
        /// Null means the channels' visibility is mixed or unknown; any channel visibility change
        /// resets it to null.
        /// </summary>
        private bool? _checkAllState = null;
        private bool _rangeVisible = false;

        public ObservableCollection<ChartViewCollection> ChartViewCollections { get; set; }
        public ObservableCollection<IChartView> CollectionViews { get; set; }

        // the log: may contain a log, or a comparison
        public BaseLogViewViewModel Log
        {
            get { return _logVm; }
        }

        /// <summary>
        /// Refills the existing collection instead of replacing it, so bindings keep the same
        /// instance. Defaults for the products come first and user collections after, so index 0 is
        /// a default whenever any default exists. A missing default is logged but not fatal.
        /// </summary>
        private void SetCollectionList(Products[] productArray)
        {
            if (ChartViewCollections == null)
            {
                ChartViewCollections = new ObservableCollection<ChartViewCollection>();
            }
            else
            {
                ChartViewCollections.Clear();
            }
            ChartViewCollections.AddRange(_viewManager.GetDefaultCollections<ChartViewCollection>(productArray));
            if (ChartViewCollections.Count < 1)
            {
                var logger = _iocContainer.Resolve<IPritatiaLogger>();
                if (logger != null)
                {
                    logger.Error($"Should have defaults for " + string.Join(",", productArray));
                }
            }
            ChartViewCollections.AddRange(_viewManager.GetUserCollections<ChartViewCollection>());
        }

        /// <summary>
        /// When false, the selection setter swaps views synchronously with no progress dialog.
        /// </summary>
        bool _showProgress = true;

        /// <summary>
        /// initial view loading done in UI thread; auto swapping of views done in 'background'
        /// </summary>
        /// <param name="log"></param>
        /// <param name="iocContainer"></param>
        public ViewCollectionViewModel(BaseLogViewViewModel log, IContainerExtension iocContainer)
        {
            _objId = ObjId++;
            _iocContainer = iocContainer;
            _logVm = log;
            _viewManager = _iocContainer.Resolve<IViewManagementService>();
            _prefService = _iocContainer.Resolve<IPreferenceService>();
            _userSettings = _iocContainer.Resolve<ISettings>();
            // Distinct products of the primary data's sources in first-seen order; an empty list
            // becomes a null array passed on to the view manager.
            List<Products> prodList = new List<Products>();
            foreach (var source in _logVm.Primary.Sources)
            {
                if (!prodList.Contains(source.Product))
                {
                    prodList.Add(source.Product);
                }
            }
            Products[] prodArray = prodList.Count > 0 ? prodList.ToArray() : null;

            SetCollectionList(prodArray);
            CollectionViews = new ObservableCollection<IChartView>();

            // Progress is switched off so the selections below rebuild views synchronously on the
            // constructing thread.
            _showProgress = false;
            // The setter only rebuilds when the value differs from the initial null. A null
            // LastCollection therefore falls through to the first listed collection, or, when none
            // exist, to the unfiltered view and a prompt.
            SelectedChartViewCollection = log.LastCollection;
            if (SelectedChartViewCollection == null)
            {
                if (ChartViewCollections.Count > 0)
                {
                    SelectedChartViewCollection = ChartViewCollections[0];
                }

                else
                {
                    _logVm.Filter = null;
                    var z = new ZeroFilterChannelViewViewModel(_logVm, _prefService, iocContainer);
                    CollectionViews.Add(z);
                    MessageBox.Show("Create a custom view collection");
                }
            }

            // Only comparisons have a Selected trace, so only they need the bump commands
            // re-evaluated when it changes.
            if (_logVm is ComparisonViewModel compareMethod)
            {
                (compareMethod as INotifyPropertyChanged).PropertyChanged += Log_PropertyChanged;
            }
            _showProgress = true;
            ShowAllViewsCommand = new DelegateCommand(DoShowAllViews, CanShowAllViews);
            ShowAllChannelsCommand = new DelegateCommand(DoShowAllChannels, CanShowAllChannels);
            AddViewComboSelectionChanged = new DelegateCommand<SelectionChangedEventArgs>(DoAddViewComboSelectionChanged);
            ConfigureCollectionCommand = new DelegateCommand(DoConfigureCollection);
            ToggleStatsCommand = new DelegateCommand(DoToggleStatsCommand);
            ToggleRangeCommand = new DelegateCommand(DoToggleRangeCommand);
            BumpLeftCommand = new DelegateCommand(() => Bump(-1), CanBump);
            BumpRightCommand = new DelegateCommand(() => Bump(1), CanBump);
        }

        private void Log_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ComparisonViewModel.Selected))
            {
                (BumpRightCommand as DelegateCommand).RaiseCanExecuteChanged();
                (BumpLeftCommand as DelegateCommand).RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Shows the add-view combo only while at least one view is hidden, since picking from it
        /// expands a view.
        /// </summary>
        public Visibility AddComboVisibility
        {
            get
            {

                for (int i = 0; i < CollectionViews.Count; i++)
                {
                    if (CollectionViews[i].Visibility == ChartView.Status_Hidden)
                    {
                        return Visibility.Visible;
                    }
                }
                return Visibility.Collapsed;
            }
        }

        private void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only visibility changes matter here, because they decide whether any view is hidden
            // and whether the show-all commands apply.
            if (e.PropertyName == nameof(IChartView.Visibility))
            {
                RaisePropertyChanged(nameof(AddComboVisibility));
                (ShowAllChannelsCommand as DelegateCommand).RaiseCanExecuteChanged();
                (ShowAllViewsCommand as DelegateCommand).RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Removes exactly the handlers BuildCollectionViews attaches, then disposes the views that
        /// are disposable, so old views stop calling back after a swap.
        /// </summary>
        private void ClearCollectionViews()
        {
            // disconnect from the views
            foreach (IChartView view in CollectionViews)
            {
                if (view is INotifyPropertyChanged p)
                {
                    p.PropertyChanged -= OnViewPropertyChanged;
                }
                if (view is BaseChannelViewViewModel c)
                {
                    c.ChannelVisibilityChanged -= OnViewChannelVisibilityChanged;
                }

                if (view is IDisposable d)
                {
                    d.Dispose();
                }
            }
            CollectionViews.Clear();
        }

        /// <summary>
        /// Reset the the channel view collections
        /// </summary>
        private void BuildCollectionViews()
        {
            try
            {
                // With no selected collection nothing is built, so the finally block installs the
                // unfiltered view; this is the path ShowAllChannels takes.
                if (_selectedChartViewCollection != null)
                {
                    foreach (var view in _viewManager.GetViews(_selectedChartViewCollection))
                    {
                        BaseChannelViewViewModel chvw = null;
                        // A comparison log gets comparison channel views and any other log gets
                        // plain ones, both built on the same persisted view.
                        if (_logVm is ComparisonViewModel compareMethod)
                        {
                            chvw = new ComparisonChannelViewViewModel(compareMethod, view, _iocContainer);
                        }
                        else
                        {
                            chvw = new ChannelViewViewModel(_logVm, view, _iocContainer);
                        }
                        CollectionViews.Add(chvw);
                        chvw.ChannelVisibilityChanged += OnViewChannelVisibilityChanged;
                        if (chvw is INotifyPropertyChanged p)
                        {
                            p.PropertyChanged += OnViewPropertyChanged;
                        }
                    }

                    // The log gets its own copy of the list, so later changes to CollectionViews
                    // leave its Filter alone until the next build.
                    _logVm.Filter = new List<IChartView>(CollectionViews);

                    // reset the add combo on each view add (as there maybe no hidden views anymore)
                    RaisePropertyChanged(nameof(CollectionViews));
                    RaisePropertyChanged(nameof(AddComboVisibility));
                }
            }
            catch (Exception e)
            {
                // Build errors are logged with the collection and swallowed; views added before
                // the error stay in place.
                var logger = _iocContainer.Resolve<IPritatiaLogger>();
                if (logger != null)
                {
                    logger.Error($"bldn vws:{_selectedChartViewCollection}:{e.Message}");
                }
            }
            finally
            {
                // An empty region gets the unfiltered view whether building failed, found no views
                // or had nothing selected, except during RefreshChannelRegion.
                if (CollectionViews.Count == 0 && !_refreshingChannelRegion)
                {
                    _logVm.Filter = null;
                    System.Windows.Threading.Dispatcher.Yield();

                    var z = new ZeroFilterChannelViewViewModel(_logVm, _prefService, _iocContainer);
                    CollectionViews.Add(z);
                }
            }
        }

        /// <summary>
        /// Any single channel change makes the check-all box indeterminate, since the channels may
        /// now differ.
        /// </summary>
        private void OnViewChannelVisibilityChanged(object channel)
        {
            _checkAllState = null;
            RaisePropertyChanged(nameof(CheckAllState));
        }

        /// <summary>
        /// Swap the collection view out of/into the channel view UI; may take up to 1 second
        /// </summary>
        public virtual ChartViewCollection SelectedChartViewCollection
        {
            get
            {
                return _selectedChartViewCollection;
            }

            set
            {
                // SetProperty returns false for an equal value, so reselecting the current
                // collection never rebuilds.
                if (SetProperty(ref _selectedChartViewCollection, value))
                {
                    if (_refreshingChannelRegion)
                    {
                        // the dropdown in this case manages its own swaps (to reduce UI flicker)
                        return;
                    }
                    else
                    {
                        // Order matters: old views are detached and disposed before LastCollection
                        // records the new choice and the new views are built.
                        Action swapPreferencesWork = () =>
                        {
                            System.Diagnostics.Stopwatch s = new System.Diagnostics.Stopwatch();
                            s.Start();
                            ClearCollectionViews();
                            _logVm.LastCollection = _selectedChartViewCollection;
                            BuildCollectionViews();
                        };

                        if (!_showProgress)
                        {
                            swapPreferencesWork();
                            return;
                        }
                        // this takes anywhere from 1.5 seconds to 10ish seconds, so the UI will hang unless we put the work in 
                        // another thread whlie we diplay a progress control
                        // Build a dialog that gives a progress spinner
                        IDialogService ds = _iocContainer.Resolve<IDialogService>();

                        // Switching views can take a while, so we will dispatch the work and keep
                        // the UI updating while preparing the new views
                        _prefLoadingContext = new BackgroundWorker();
                        // The worker thread only hands the swap back to the UI thread with a
                        // blocking Invoke, because the swap creates views and changes bound
                        // collections; the worker ends once the swap has run.
                        _prefLoadingContext.DoWork += (o, e) =>
                        {
                            Application.Current.Dispatcher.Invoke(swapPreferencesWork);
                        };

                        LoadProgressViewModel vm = new LoadProgressViewModel(_prefLoadingContext, "Swapping preferences ...");

                        _prefLoadingContext.RunWorkerAsync();

                        // closes when the prefLoadingContext finishes
                        ds.ShowDialog(vm);
                    }
                }
            }
        }

        // may be called after add -> Save; rebuilds view collections, then the channel regions
        public void RefreshChannelRegion(ChartViewCollection collection = null)
        {
            // The collection to restore is the argument, or else the log's last collection,
            // captured before the list is rebuilt.
            ChartViewCollection selectedCollection = collection ?? _logVm.LastCollection; //to restore

            List<Products> prodList = new List<Products>();
            foreach (var source in _logVm.Primary.Sources)
            {
                if (!prodList.Contains(source.Product))
                {
                    prodList.Add(source.Product);
                }
            }
            Products[] prodArray = prodList.Count > 0 ? prodList.ToArray() : null;

            // Set around the list rebuild so that any selection change it causes only stores a
            // value instead of swapping views.
            _refreshingChannelRegion = true;
            try
            {
                SetCollectionList(prodArray);

                // just this will get the drop down items refreshed 
                RaisePropertyChanged(nameof(ChartViewCollections));
            }
            catch
            {
                // we want to try to swap back to SelectedChartViewCollection, but don't choke if we can't
            }
            // Reset outside the try, so a failed rebuild cannot leave swapping disabled.
            _refreshingChannelRegion = false;
            if (selectedCollection != null)
            {
                // Restores the matching collection, or the first default if it is gone. Views are
                // rebuilt only when that result differs from the stored selection, and a null
                // result leads to the unfiltered view.
                SelectedChartViewCollection = FirstOrDefault(ChartViewCollections, col => col.Equals(selectedCollection));
            }
        }

        /// <summary>
        /// Predicate match first, then the first default collection, else null.
        /// </summary>
        ChartViewCollection FirstOrDefault(IList<ChartViewCollection> collections, Func<ChartViewCollection, bool> predicate)
        {
            var matchingName = collections.FirstOrDefault(predicate);
            if (matchingName != null)
            {
                return matchingName;
            }
            return collections.FirstOrDefault(col => col.IsDefault);
        }

        public override string ToString()
        {
            return $"VwCol:{_objId}sel:{_selectedChartViewCollection}vws:{CollectionViews?.Count ?? 0}";
        }

        public bool? CheckAllState
        {
            get
            {
                return _checkAllState;
            }
            set
            {
                // Null is treated as false, and only a change from the current state acts. From
                // null, setting false still unchecks everything, while setting true twice checks
                // only once.
                bool newCheckState = value.GetValueOrDefault();
                if (_checkAllState != newCheckState)
                {
                    CheckAll(newCheckState);
                    _checkAllState = newCheckState;
                }
            }
        }

        /// <summary>
        /// Implement visible all. Expensive as we need to notify scaling changes
        /// </summary>
        /// <param name="checkState"></param>
        private void CheckAll(bool checkState)
        {
            // check/uncheck all channels in all view that are eligible to have them
            foreach (var view in CollectionViews)
            {
                // Only expanded views take part; views in any other state keep their channels as
                // they are.
                if (view.Visibility == ChartView.Status_Expanded)
                {
                    foreach (var channelView in view.Channels)
                    {
                        // Every data set of the log is searched, so in a comparison each trace's
                        // copy of the channel follows the box. The nested loops cost views times
                        // channels times data sets times channels.
                        foreach (ChartData logData in _logVm.DataSet)
                        {
                            if (logData != null)
                            {
                                foreach (object chartOrComparison in logData.Channels)
                                {
                                    if (chartOrComparison is IChartableChannel channel && channel.Id == channelView.Id)
                                    {
                                        channel.Visible = checkState;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Show a hidden/closed  view
        /// </summary>
        public ICommand AddViewComboSelectionChanged { get; }
        private void DoAddViewComboSelectionChanged(SelectionChangedEventArgs args)
        {
            // Marks the event handled and uses only the first added item; only a
            // ChannelViewViewModel is expanded.
            args.Handled = true;
            if (args.AddedItems.Count > 0)
            {
                ChannelViewViewModel view = args.AddedItems[0] as ChannelViewViewModel;
                if (view != null)
                {
                    view.Visibility = ChartView.Status_Expanded;
                }
            }
            if (args.Source is ComboBox c)
            {
                // Clearing the combo lets the same view be picked again; the selection change this
                // raises has no added items and so does nothing.
                c.SelectedItem = null;
            }
        }

        /// <summary>
        /// Show all the views that are closed
        /// </summary>
        public ICommand ShowAllViewsCommand { get; }
        private void DoShowAllViews()
        {
            foreach (var view in CollectionViews)
            {
                view.Visibility = ChartView.Status_Expanded;
            }
        }
        /// <summary>
        /// Disabled with no selected collection, as the unfiltered view is then the only one shown.
        /// </summary>
        private bool CanShowAllViews() => (SelectedChartViewCollection == null) ? false : (CollectionViews.FirstOrDefault(v => v.Visibility == ChartView.Status_Hidden) != null);

        public ICommand ShowAllChannelsCommand { get; }
        private void DoShowAllChannels()
        {
            // Clearing the selection builds no views, so BuildCollectionViews falls back to the
            // unfiltered view with a null Filter.
            SelectedChartViewCollection = null;
        }
        private bool CanShowAllChannels() => SelectedChartViewCollection != null;

        /// <summary>
        /// Screw these - they aren't functional yet. They'll probably be invoked from the Views combo and the list of Channels is the list of hidden views to choose from
        /// </summary>
        public ICommand AddViewCommand { get; }
        private void DoAddView()
        {
            MessageBox.Show("Add/show a hidden/closed view");
        }

        public ICommand ToggleStatsCommand { get; }
        private void DoToggleStatsCommand()
        {
            // RangeWindowEnable is the statistics flag, and enabled is its new value.
            bool enabled = !_logVm.RangeWindowEnable;
            // can't both be showing at the same time
            if (_rangeVisible && enabled)
            {
                DoToggleRangeCommand();
            }

            foreach (var collection in CollectionViews)
            {
                collection.IsStatsVisible = enabled;
            }
            _logVm.RangeWindowEnable = enabled;
            RaisePropertyChanged(nameof(IsStatsVisible));
        }

        public bool IsStatsVisible
        {
            get
            {
                return _logVm.RangeWindowEnable;
            }
        }

        public ICommand ToggleRangeCommand { get; set; }
        private void DoToggleRangeCommand()
        {
            bool enabled = !_rangeVisible;
            // Mirror of the statistics rule: showing the range pane turns statistics off first.
            if (_logVm.RangeWindowEnable && enabled)
            {
                DoToggleStatsCommand();
            }

            foreach (var collection in CollectionViews)
            {
                collection.IsRangeVisible = enabled;
            }
            // Raises IsRangeVisible, the property that exposes this field.
            SetProperty(ref _rangeVisible, enabled, nameof(IsRangeVisible));
        }

        public bool IsRangeVisible => _rangeVisible;

        public ICommand BumpLeftCommand { get; }
        public ICommand BumpRightCommand { get; }

        public bool CanBump()
        {
            // Only a comparison with a selected trace can be nudged.
            if (_logVm is ComparisonViewModel compareMethod)
            {
                return compareMethod.Selected != null;
            }
            return false;
        }

        public bool Comparing => _logVm is ComparisonViewModel;
        private void Bump(int direction)
        {
            // Adds the direction, -1 or 1, to the selected data set's BumpPosition; the message
            // covers calls made with no selected trace or on a log that is not a comparison.
            bool bumped = false;
            if (_logVm is ComparisonViewModel)
            {
                if (_logVm.Selected != null)
                {
                    // find the selected log; there should be one
                    _logVm.Selected.BumpPosition += direction;
                    bumped = true;
                }
            }
            if (bumped == false)
            {
                MessageBox.Show("A trace must be seleced in order to nudge a data set");
            }
        }

        public ICommand ConfigureCollectionCommand { get; }
        private void DoConfigureCollection()
        {
            ChannelViewManagementViewModel vm = new ChannelViewManagementViewModel(Log, _iocContainer);
            var result = _iocContainer.Resolve<IDialogService>().ShowDialog(vm);
            bool changed = true;
            // The dialog result is compared with true, so a cancelled or closed dialog changes
            // nothing.
            if (result == changed)
            {
                // The same collection is reloaded only when it is a user collection; a different
                // choice is always reloaded and selected.
                if (vm.SelectedChartViewCollection.Equals(SelectedChartViewCollection))
                {
                    // if new or modifided (only happens if it is a user collection)
                    if (!vm.SelectedChartViewCollection.IsDefault)  
                    {
                        RefreshChannelRegion(vm.SelectedChartViewCollection);
                    }
                }
                else
                {
                    // the user file, add, or apply was used so this is necessary
                    RefreshChannelRegion(vm.SelectedChartViewCollection);
                }
            }
        }

        /// <summary>
        /// Drag a dragIfo in the channel region
        /// </summary>
        /// <param name="dropInfo"></param>
        public void DragOver(IDropInfo dropInfo)
        {
            // Uses the library's default drag feedback unchanged.
            GongSolutions.Wpf.DragDrop.DragDrop.DefaultDropHandler.DragOver(dropInfo);
        }

        /// <summary>
        /// On drop in the channel region, update strip positions
        /// </summary>
        /// <param name="dropInfo"></param>
        public void Drop(IDropInfo dropInfo)
        {
            // take the max of chart order, adjust everything above the insert, then set this value and the insert position 
            int fromIndex = dropInfo.DragInfo.SourceIndex;
            // InsertIndex is a gap between items, so the arithmetic matches the channel
            // reordering: moving from 0 to 3 sets view 0 to Position 2 and lowers views 1 and 2 by
            // one.
            int toIndex = dropInfo.InsertIndex;
            // Drops that are out of range or land in the same place change nothing and skip the
            // default move.
            if (toIndex > CollectionViews.Count || fromIndex > CollectionViews.Count || fromIndex == toIndex)
            {
                return;
            }

            try
            {
                CollectionViews[fromIndex].Position = toIndex - (fromIndex < toIndex ? 1 : 0);

                if (fromIndex < toIndex)
                {
                    for (int i = fromIndex + 1; i < toIndex; i++)
                    {
                        CollectionViews[i].Position--;
                    }
                }
                else
                {
                    for (int i = toIndex; i < fromIndex; i++)
                    {
                        CollectionViews[i].Position++;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed; the default drop below still runs.
                var logger = _iocContainer.Resolve<IPritatiaLogger>();
                if (logger != null)
                {
                    logger.Error($"svordr {this}.{e}");
                }
            }

            // Positions were set using indices from before the move; the default handler then
            // moves the item within CollectionViews.
            GongSolutions.Wpf.DragDrop.DragDrop.DefaultDropHandler.Drop(dropInfo);
        }
    }
}
