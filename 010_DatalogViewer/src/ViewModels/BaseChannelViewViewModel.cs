/*
 * Adapts one ChartView panel for binding, with its properties passed through to the ChartView;
 * changes to Visibility, Group, Position and Name are also saved to the user database in the
 * background. When the log's LastCollection is editable, changes to a watched channel's
 * AxisVisible, AxisOrientation or Visible are copied into collection preferences and saved, and a
 * Visible change is announced through ChannelVisibilityChanged. Subclasses choose which channels
 * to watch by calling RegisterChannelPropertyChanges, and must undo that in
 * UnregisterAllChannelPropertyChanges, which Dispose calls. The commands for expanding,
 * minimizing, hiding, grouping and navigating all work through these same properties. On drag and
 * drop, the subclass reorders channels before the default handler moves the item.
 */
using GongSolutions.Wpf.DragDrop;
using Pritatia.Efi;
using Pritatia.Efi.Apps;
using Pritatia.Efi.Datalog.Charts;
using Pritatia.Efi.Datalog.Charts.Channels;
using Pritatia.Efi.Datalog.Charts.Preferences;
using Pritatia.Efi.Datalog.Charts.Views;
using Pritatia.Efi.Database;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Resources;
using Pritatia.Efi.Shell.Dialogs;
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;

namespace DatalogViewer.ViewModels
{
    public abstract class BaseChannelViewViewModel
        : BindableBase, IDropTarget, IChartView, IDisposable
    {

        /// <summary>
        /// Raised with the channel whose Visible value changed, after the attempt to save the
        /// preference.
        /// </summary>
        public delegate void ChannelVisibilityChangedHandler(object channel);

        protected BaseLogViewViewModel _log;

        public BaseLogViewViewModel Log { get { return _log; } }
        protected IPreferenceService _preferenceService;
        protected ChartView _chartView;
        protected IContainerExtension _container;
        protected IPermissionService _permissionService;

        #region constructor(log, chartView, container)


        public event ChannelVisibilityChangedHandler ChannelVisibilityChanged;
        public bool Editable { get; protected set; }

        /// <summary>
        /// Names of the channel properties whose changes are persisted. This array and the
        /// reflection cache below are built only when Editable is true, and handlers that read them
        /// are registered only in that case.
        /// </summary>
        string[] _observableProperties;
        PropertyInfo[] _cachedIChartableProps;

        protected abstract void UnregisterAllChannelPropertyChanges();

        /// <summary>
        /// Editable is decided here from the log's LastCollection, and this class does not
        /// recompute it later.
        /// </summary>
        public BaseChannelViewViewModel(BaseLogViewViewModel log, ChartView chartView, IContainerExtension container)
        {
            _log = log;
            _container = container;
            _preferenceService = _container.Resolve<IPreferenceService>();
            _permissionService = _container.Resolve<IPermissionService>();
            _chartView = chartView;
            Editable = _permissionService.IsEditable(_log.LastCollection);
            if (Editable)
            {
                _cachedIChartableProps = typeof(IChartableChannel).GetProperties();
                _observableProperties = new string[] { nameof(IChartableChannel.AxisVisible),
                                                    nameof(IChartableChannel.AxisOrientation),
                                                    nameof(IChartableChannel.Visible) };
            }
            HideViewCommand = new DelegateCommand(OnHide);
            ExpandViewCommand = new DelegateCommand(OnExpand);
            MinimizeViewCommand = new DelegateCommand(OnMinimize);
            ToggleVisibilityCommand = new DelegateCommand(OnToggleVisibility);


            AssignToGroupCommand = new DelegateCommand<string>(OnAssignToGroup);

            ToggleColorCommand = new DelegateCommand<IChartableChannel>(OnToggleColor);
            // Configuration is offered only while Editable is true; CanExecute ignores the channel
            // argument.
            ChannelConfigCommand = new DelegateCommand<IChartableChannel>(OnChannelConfig, CanConfigureChannelPreferences);

            SelectChannelCommand = new DelegateCommand<IChartableChannel>(OnSelectChannel);

            StatusClickCommand = new DelegateCommand<IChartableChannel>(OnStatusClick);
            LeftClickCommand = new DelegateCommand<IChartableChannel>(OnChannelLabelLeftClick);
            RightClickCommand = new DelegateCommand<IChartableChannel>(OnChannelLabelRightClick);
        }

        #endregion constructor



        #region Track When Observable Properties Change.


        /// <summary>
        /// Subscribes only when Editable is true and the channel is a ScalarChannel whose Override
        /// is false. Other channels can change without anything being persisted.
        /// </summary>
        protected void RegisterChannelPropertyChanges(IChartableChannel chartable)
        {
            if (Editable)
            {
                if (chartable is INotifyPropertyChanged notifier)
                {
                    if (chartable is ScalarChannel sc && !sc.Override)
                        notifier.PropertyChanged += OnChannelPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Removes the handler without checking Editable or the channel type, so it can be called
        /// for any channel.
        /// </summary>
        protected void UnregisterChannelPropertyChanges(IChartableChannel chartable)
        {
            if (chartable is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged -= OnChannelPropertyChanged;
            }
        }

        protected void OnChannelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The linear scan stops at the first name equal to the changed property. For example,
            // "Visible" matches the third entry, while "Color" matches none and the change is
            // ignored.
            var monitored = false;
            for (int i = 0; !monitored && i < _observableProperties.Length; monitored = _observableProperties[i++].Equals(e.PropertyName))
                ;

            if (monitored)
            {
                if (sender is IChartableChannel chartable)
                {
                    IDbPreferenceObject prefObj = default(IDbPreferenceObject);
                    try
                    {
                        ICollectionPreferences prefs = _preferenceService.GetCollectionService(_log.LastCollection);

                        // A sender that is not a ScalarChannel returns here, which also skips the
                        // ChannelVisibilityChanged raise below.
                        if (!(chartable is ScalarChannel scalarChannel)) return;

                        //we want the product here, not the instance id...
                        var productId = new PritatiaProductIdentifier(scalarChannel.Source.Product, scalarChannel.Source.SerialNumber);
                        CommonChannelPreferences commonPrefs = prefs.GetCommonChannelPreferences(
                                productId, chartable.Id, chartable);

                        prefObj = commonPrefs;
                        ChannelPreferences chnlPrefs = default(ChannelPreferences);
                        // AxisVisible and AxisOrientation are written to the common preferences,
                        // keyed by product, serial number and channel id. Only Visible goes to the
                        // per-channel preferences, which also key on the channel index, so
                        // chnlPrefs stays null for the other two properties.
                        if (e.PropertyName.Equals(nameof(IChartableChannel.Visible)))
                        {
                            chnlPrefs = prefs.GetChannelPreferences(
                                productId,
                                chartable.Id, chartable.Index, chartable);
                            prefObj = chnlPrefs;
                        }

                        // Copies the changed value by matching its name against the
                        // IChartableChannel interface properties, reading it from the channel and
                        // writing it onto the chosen preference object.
                        foreach (PropertyInfo pi in _cachedIChartableProps)
                        {

                            if (pi.Name == e.PropertyName)
                            {
                                pi.SetValue(prefObj, pi.GetValue(chartable));
                                break;
                            }
                        }

                        // Both objects are passed to Save even though only one was changed;
                        // chnlPrefs is null unless Visible changed.
                        prefs.Save(commonPrefs, chnlPrefs);
                    }
                    catch (Exception ex)
                    {
                        // Failures in the lookup, copy or save are logged along with the
                        // preference object (if one was assigned) and are then swallowed, so the
                        // change shown in the UI stays in place.
                        var logger = _container.Resolve<IPritatiaLogger>();
                        if (logger != null) logger.Error($"svng pref {prefObj}:{ex.Message}");
                    }

                    // Raised even when saving failed, as long as the sender was a ScalarChannel.
                    if (e.PropertyName.Equals(nameof(IChartableChannel.Visible)))
                    {
                        ChannelVisibilityChanged?.Invoke(chartable);
                    }
                }
            }
        }

        #endregion


        #region Persist Visibility

        /// <summary>
        /// Resolved from the container on first use and reused after that.
        /// </summary>
        PritatiaUserDb UserDb
        {
            get
            {
                if (_userDb == null)
                {
                    _userDb = _container.Resolve<PritatiaUserDb>();
                }

                return _userDb;
            }
        }
        PritatiaUserDb _userDb;

        /// <summary>
        /// Because this is async void, callers carry on at once and never see completion or errors.
        /// Objects the permission service rejects are skipped. Serialization runs on a thread-pool
        /// task, and any exception is logged with this view model's ToString and the property name.
        /// </summary>
        protected async void PersistProp(IDbSingleTableObjectMapping persistentObj, string prop)
        {

            if (!_permissionService.IsEditable(persistentObj))
                return;

            try
            {
                await Task.Run(() => UserDb.SerializeProperty(persistentObj, prop));
            }
            catch (Exception)
            {
                var logger = _container.Resolve<IPritatiaLogger>();
                if (logger != null) logger.Error($@"Prop:{this}.{prop}");
            }
        }


        #endregion


        #region IChartView (proxies to ChartView)

        /// <summary>
        /// Setting a new status updates ControlVisible and ChannelsVisible, raises notifications
        /// and persists the value. Assigning the current value does nothing, so nothing is saved.
        /// </summary>
        public virtual int Visibility
        {
            get => _chartView.Visibility;
            set
            {
                if (_chartView.Visibility != value)
                {
                    _chartView.Visibility = value;
                    // Hidden hides the whole control; Minimized keeps the control but hides the
                    // channel list; any other value, such as Expanded, shows both.
                    if (value == ChartView.Status_Hidden)
                    {
                        ControlVisible = false;
                        ChannelsVisible = false;
                    }
                    else if (_chartView.Visibility == ChartView.Status_Minimized)
                    {
                        ControlVisible = true;
                        ChannelsVisible = false;
                    }
                    else
                    {
                        ControlVisible = true;
                        ChannelsVisible = true;
                    }

                    RaisePropertyChanged(nameof(Visibility));
                    PersistProp(_chartView, nameof(Visibility));
                    RaisePropertyChanged(nameof(IsChannelListVisible));
                }
            }

        }
        bool _controlVisible = true;
        public bool ControlVisible
        {
            // The getter is worked out from the chart's status, not from the backing field, so it
            // is true for any status below Status_Hidden. The setter only raises the notification.
            get { return _chartView.Visibility < ChartView.Status_Hidden; }
            set { SetProperty(ref _controlVisible, value, nameof(ControlVisible)); }
        }

        bool _channelsVisible = true;
        public bool ContainsChannels
        {
            // False when Channels is null as well as when it is empty, because a null count
            // compares as false.
            get { return _chartView.Channels?.Count > 0; }
        }

        public bool IsChannelListVisible
        {
            get { return ContainsChannels && ChannelsVisible; }
        }

        bool _statsVisible;
        public bool IsStatsVisible
        {
            get { return _statsVisible; }
            set { SetProperty(ref _statsVisible, value, nameof(IsStatsVisible)); }
        }
        bool _isRangeVisible;
        public bool IsRangeVisible
        {
            get { return _isRangeVisible; }
            set { SetProperty(ref _isRangeVisible, value, nameof(IsRangeVisible)); }
        }

        public bool ChannelsVisible
        {
            // Only Expanded counts as showing channels. The setter stores a field and raises
            // notifications, but the value read back always comes from the chart status.
            get { return _chartView.Visibility == ChartView.Status_Expanded; }
            set
            {
                SetProperty(ref _channelsVisible, value, nameof(ChannelsVisible));
                RaisePropertyChanged(nameof(ChannelsVisible));
                RaisePropertyChanged(nameof(IsChannelListVisible));
            }
        }
        public ObservableCollection<ChartViewChannel> Channels
        {
            get { return _chartView.Channels; }
        }


        public int Group
        {
            get { return _chartView.Group; }
            set
            {
                if (_chartView.Group != value)
                {
                    _chartView.Group = value;
                    RaisePropertyChanged(nameof(Group));
                    PersistProp(_chartView, nameof(Group));
                }
            }
        }


        public int Position
        {
            get { return _chartView.Position; }
            set
            {
                if (_chartView.Position != value)
                {
                    _chartView.Position = value;
                    RaisePropertyChanged(nameof(Position));
                    PersistProp(_chartView, nameof(Position));
                }
            }
        }


        public string Name
        {
            get { return _chartView.Name; }
            set
            {
                if (_chartView.Name != value)
                {
                    _chartView.Name = value;
                    RaisePropertyChanged(nameof(Name));
                    PersistProp(_chartView, nameof(Name));
                }
            }
        }
        #endregion


        #region ExpandViewCommand


        public ICommand ExpandViewCommand { get; }

        public void OnExpand()
        {
            Visibility = ChartView.Status_Expanded;
        }





        #endregion


        #region HideViewCommand
        public ICommand HideViewCommand { get; }

        public void OnHide()
        {
            Visibility = ChartView.Status_Hidden;
        }
        #endregion

        #region MinimizeViewCommand
        public ICommand MinimizeViewCommand { get; }

        public void OnMinimize()
        {
            Visibility = ChartView.Status_Minimized;
        }
        #endregion




        public ICommand ToggleVisibilityCommand { get; }

        /// <summary>
        /// Switches only between Expanded and Minimized, so a hidden view stays hidden.
        /// </summary>
        void OnToggleVisibility()
        {
            if (Visibility == ChartView.Status_Expanded)
            {
                Visibility = ChartView.Status_Minimized;
            }
            else
            {
                if (Visibility == ChartView.Status_Minimized)
                {
                    Visibility = ChartView.Status_Expanded;
                }
            }
        }
        public ICommand AssignToGroupCommand { get; }
        /// <summary>
        /// Accepts only whole numbers 0 through 3. For example, "2" sets Group to 2, while "4",
        /// "-1" or "x" fail the parse or the bound and leave Group unchanged.
        /// </summary>
        public void OnAssignToGroup(string strGroup)
        {
            uint group = uint.MaxValue;
            if (uint.TryParse(strGroup, out group)
                      && group <= 3u)
                Group = (int)group;
        }
        public ICommand SelectChannelCommand { get; }

        void OnSelectChannel(IChartableChannel channel)
        {
            _log.SelectedItem = channel;
        }

        #region ChannelConfigCommand

        public ICommand ChannelConfigCommand { get; }

        bool CanConfigureChannelPreferences(IChartableChannel channel)
        {
            return Editable;
        }
        void OnChannelConfig(IChartableChannel channel)
        {
            if (channel is ScalarChannel scalar)
            {
                var dialogSvc = _container.Resolve<IDialogService>();
                var pref = _preferenceService.GetCollectionService(_log.LastCollection);
                var dialogvm = new DatalogViewer.Dialog.ViewModels.ScalarChannelConfigViewModel(scalar, _log, pref, _container);

                dialogSvc.ShowDialog<DatalogViewer.Dialog.ViewModels.ScalarChannelConfigViewModel>(dialogvm);
            }
        }

        #endregion


        #region ToggleColorCommand

        public ICommand ToggleColorCommand { get; }

        void OnToggleColor(IChartableChannel channel)
        {
            if (channel != null)
            {
                channel.Color = DefaultColors.NextColor();
            }
        }

        #endregion


        #region StatusClickCommand

        public ICommand StatusClickCommand { get; }

        /// <summary>
        /// Moves the selected time to the next status transition after the current selection,
        /// wrapping round to the first one. With transitions at 1, 5 and 9 s, a selection at 5
        /// moves to 9; at 9 there is no later transition, so it goes back to 1; a NaN selection
        /// goes to 1.
        /// </summary>
        void OnStatusClick(IChartableChannel channel)
        {
            if (channel is ScalarChannel channelScalar)
            {
                if (channelScalar.StatusTransitions.Count > 0)
                {
                    var log = channelScalar.Source.Log;
                    var selectedTime = _log.SelectedTime;
                    // Transition times are converted to chart seconds through the channel's own
                    // source log, so they can be compared with SelectedTime.
                    var firstTime = log.ToChartTimeSeconds(channelScalar.StatusTransitions[0].Time);
                    if (!double.IsNaN(selectedTime))
                    {
                        for (int i = 1; i < channelScalar.StatusTransitions.Count; i++)
                        {
                            var nextTime = log.ToChartTimeSeconds(channelScalar.StatusTransitions[i].Time);
                            if (nextTime > selectedTime)
                            {
                                firstTime = nextTime;
                                break;
                            }
                        }
                    }
                    _log.SelectedTime = firstTime;
                }
            }
        }
        #endregion


        #region LeftClickCommand

        public ICommand LeftClickCommand { get; }

        /// <summary>
        /// Virtual so subclasses can change what a label click does. The base class toggles the
        /// channel's left axis, and the right-click handler toggles the right axis.
        /// </summary>
        protected virtual void OnChannelLabelLeftClick(IChartableChannel channel)
        {
            ChartData.ToggleAxisVisibility(channel, AxisOrientation.Left);
        }

        #endregion

        #region RightClickCommand

        public ICommand RightClickCommand { get; }
        protected virtual void OnChannelLabelRightClick(IChartableChannel channel)
        {
            ChartData.ToggleAxisVisibility(channel, AxisOrientation.Right);
        }

        #endregion



        public void DragOver(IDropInfo dropInfo)
        {
            DragDrop.DefaultDropHandler.DragOver(dropInfo);
        }

        /// <summary>
        /// The subclass gets the source and insert indexes before the default handler moves the
        /// item in the bound collection.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            ReorderingChannels(dropInfo.DragInfo.SourceIndex, dropInfo.InsertIndex);
            DragDrop.DefaultDropHandler.Drop(dropInfo);
        }

        protected abstract void ReorderingChannels(int fromIndex, int toIndex);

        /// <summary>
        /// Empty while channels are expanded. Otherwise, three minimized channels give "3 hidden",
        /// for example, and no channels gives "No assigned channels!".
        /// </summary>
        public string ExpanderToolTip
        {
            get
            {

                if (ChannelsVisible)
                {
                    return string.Empty;
                }
                if (Channels == null || Channels.Count == 0)
                {
                    return "No assigned channels!";
                }
                return $"{Channels.Count} hidden";
            }
        }

        public abstract bool ShowVisibilityToggle { get; }

        public override string ToString()
        {
            return $"basechvwvm:({_chartView})";
        }





        #region IDisposable
        /// <summary>
        /// Leaves the unregistering to the subclass, which knows which channels it subscribed to.
        /// </summary>
        public void Dispose()
        {
            UnregisterAllChannelPropertyChanges();
        }
        #endregion
    }
}
