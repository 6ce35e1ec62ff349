/*
 * Backs a selection dialog in which the user picks, creates, duplicates and deletes chart view
 * collections, edits their views and assigns the log's channels to them; the picked collection
 * becomes the dialog's result. The constructor loads the user collections, then the default
 * collections for the log's products, builds the channel list from the primary log's sources, and
 * selects a starting collection. Edits stay in memory: removed channels, views and collections are
 * queued in three lists. Ok writes everything out in a fixed order: queued channels, queued views,
 * saves of editable collections with their views, then queued collections. _currentChartView is
 * the view that receives channels added from the channel list.
 */
using DatalogViewer.Models;
using DatalogViewer.Services;
using DatalogViewer.ViewModels;
using Pritatia.Efi;
using Pritatia.Efi.Database;
using Pritatia.Efi.Datalog.Charts;
using Pritatia.Efi.Datalog.Charts.Channels;
using Pritatia.Efi.Datalog.Charts.Preferences;
using Pritatia.Efi.Datalog.Charts.Views;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Resources;
using Pritatia.Efi.Sdk;
using Prism.Regions;
using Prism.Commands;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop;
using System.Windows;
using DatalogViewer.Views;

namespace DatalogViewer.Dialog.ViewModels
{
    /// <summary>
    /// Dialog view model whose result is a ChartViewCollection; as an IDropTarget it also handles
    /// channels dragged out of a view's channel list.
    /// </summary>
    public class ChannelViewManagementViewModel : PritatiaDialogViewModel<ChartViewCollection>, IDropTarget
    {
        private readonly IPritatiaLogger _logger;
        private readonly IMessageBoxService _messageBoxService;
        private readonly IViewManagementService _viewManager;
        /// <summary>
        /// Kept after construction so TunerService, PritatiaUserDb and IPreferenceService can be
        /// resolved later.
        /// </summary>
        internal IContainerExtension _iocContainer;
        /// <summary>
        /// Assigned once in the full constructor; stays null when the designer constructor is used.
        /// </summary>
        private IPermissionService Permissions
        {
            get;
        }

        /// <summary>
        /// Supplies the product list, the primary source and its channels, and the remembered
        /// LastCollection, which DeleteViewCollection can clear.
        /// </summary>
        private readonly BaseLogViewViewModel _log;

        public BaseLogViewViewModel Log { get { return _log; } }        

        /// <summary>
        /// Written only by the SelectedChartViewCollection setter, which loads the collection's
        /// views on first selection.
        /// </summary>
        private ChartViewCollectionConfig _selectedChartViewCollection;

        /// <summary>
        /// Filled once by InitTreeList during construction.
        /// </summary>
        public ObservableCollection<ViewTreeModelItem> TreeItemCollection
        {
            get;
            set;
        }

        /// <summary>
        /// With no permission service the null-conditional yields null, and null == true is false,
        /// so the dialog then reads as not editable. The check is made against this view model, not
        /// against a collection.
        /// </summary>
        public bool IsEditable
        {
            get
            {
                bool? editable = Permissions?.IsEditable((object)this);
                return editable == true;
            }
        }

        /// <summary>
        /// Leaves every collection, command and service null.
        /// </summary>
        public ChannelViewManagementViewModel()
        {
            // this implicit ctor is used by the Designer to present a preview             
        }
        public string Source
        {
            get;
        }
        public string SourceTooltip
        {
            get;
        }

        /// <summary>
        /// Target view for AddChannelToLatestView. AdjustSelectedView and SetMostRecentView set it,
        /// and DeleteView clears it when that view is deleted.
        /// </summary>
        private ChartViewConfig _currentChartView;

        /// <summary>
        /// The order matters. ChartViewCollections must be filled before InitTreeList and
        /// FindNextCollectionSelection read it. Channels must exist before a selection is made,
        /// because the setter matches stored channels to live ones and RefreshAssignedStatus walks
        /// Channels.
        /// </summary>
        public ChannelViewManagementViewModel(BaseLogViewViewModel log, IContainerExtension container) : base(DialogTypes.Selection, "Pritatia Performance Products")
        {
            _iocContainer = container;
            _log = log;
            _viewManager = container.Resolve<IViewManagementService>();
            _logger = container.Resolve<IPritatiaLogger>();
            _messageBoxService = container.Resolve<IMessageBoxService>();
            Permissions = container.Resolve<IPermissionService>();
            // May be null, which the warning below allows for. It is also the filter for the
            // default collections.
            var products = _log.GetRelavantProductList();
            ChartViewCollections = new ObservableCollection<ChartViewCollectionConfig>(
                _viewManager.GetUserCollections<ChartViewCollection>(null).Select(coll => new ChartViewCollectionConfig(coll))
            );
            // User collections come first and defaults are appended after them, so the count
            // difference is the number of defaults. For example, 3 user and 2 default collections
            // give a count of 5 and systemSize 2.
            var initialSize = ChartViewCollections.Count;
            _logger.Debug($"Loaded ${initialSize} user ChartViewCollection records");
            // now get systemview collections, applicable for this log (so, by message) and add them...

            var systemViews = _viewManager.GetDefaultCollections<ChartViewCollection>(products).Select(c => new ChartViewCollectionConfig(c));
            ChartViewCollections.AddRange(systemViews);
            var systemSize = ChartViewCollections.Count - initialSize;
            _logger.Debug($"Loaded ${systemSize} user ChartViewCollection records");
            if (systemSize == 0)
            {
                // Joins the products with ", " and keeps the trailing separator. Products A and B
                // give "A, B, ".
                StringBuilder builder = new StringBuilder();
                if (products != null)
                {
                    foreach (var p in products)
                    {
                        builder.Append(p);
                        builder.Append(", ");
                    }
                }
                _logger.Warning($"No default view collections available for products {builder}");
            }
            InitTreeList();
            Channels = new ObservableCollection<ChartableChannelViewModel>();
            // Every source is cast to ScalarChannelSource and every channel to Channel<float>. A
            // source or channel of another type throws InvalidCastException here and ends
            // construction.
            foreach (var item in log.Primary.Sources)
            {
                var src = (ScalarChannelSource)item;
                foreach (var channel in item.Channels)
                {
                    // A fresh identifier is made for each channel, from its source's product and
                    // serial number.
                    var val = new PritatiaProductIdentifier(src.Product, src.SerialNumber);
                    var ch = (Channel<float>)channel;
                    Channels.Add(new ChartableChannelViewModel(ch, val));
                }
                    // add in all the various Channels from sources
            }
            // Source and SourceTooltip are get-only and are set only here, from a product lookup
            // on the primary source.
            var svc = new TunerService(_iocContainer);
            var info = svc.ProductLookup(_log.Primary.Source);
            Source = info.Name;
            SourceTooltip = info.Tooltip;
            // The queues start empty. The delete handlers and the drop handler fill them, and Ok
            // reads them.
            _deletedViewCollections = new List<ChartViewCollectionConfig>();
            _deletedViews = new List<ChartViewConfig>();
            _deletedChannels = new List<ChartViewChannelConfig>();
            ChartViewCollectionConfig nextSelection = FindNextCollectionSelection();
            // Only this command has a CanExecute. It asks about the currently selected collection
            // and is re-evaluated when the selection setter raises CanExecuteChanged. The other
            // handlers check permissions themselves.
            AddNewViewCommand = new DelegateCommand(AddNewView, ()=>Permissions.IsEditable(_selectedChartViewCollection));
            AddNewViewCollectionCommand = new DelegateCommand(AddNewViewCollection);
            DuplicateCollectionCommand = new DelegateCommand(DuplicateCollection);
            DeleteViewCollectionCommand = new DelegateCommand(DeleteViewCollection);
            AddChannelToLatestViewCommand = new DelegateCommand<ChartableChannelViewModel>(AddChannelToLatestView);
            DeleteSelectedChannelCommand = new DelegateCommand<ChartViewCollectionConfig>(DeleteSelectedChannel);
            DeleteViewCommand = new DelegateCommand<ChartViewConfig>(DoDeleteViewCommand);
            ChartViewSelectedCommand = new DelegateCommand<ChartViewConfig>(DoChartViewSelectedCommand);
            // Selection comes last because the setter calls RaiseCanExecuteChanged on commands
            // that would be null before the lines above.
            if (nextSelection != null)
            {
                SelectedChartViewCollection = nextSelection;
            }
        }

        /// <summary>
        /// Prefers the collection that equals the log's LastCollection and otherwise falls back to
        /// the first collection. It returns null for an empty list. It is used at construction and
        /// after a collection is deleted.
        /// </summary>
        private ChartViewCollectionConfig FindNextCollectionSelection()
        {
            ChartViewCollectionConfig result = null;
            if (_log.LastCollection != null)
            {
                result = ChartViewCollections.FirstOrDefault((cfg) => _log.LastCollection.Equals(cfg));
            }
            if (result == null &&  ChartViewCollections != null && ChartViewCollections.Count > 0)
            { 
                result = ChartViewCollections.FirstOrDefault();
                // On a non-empty list, FirstOrDefault returns null only if the first element
                // itself is null.
                if (result == null)
                {
                    _logger.Error("Pulled a null record from the ChartViewCollections (data error?)");
                }
            }
            return result;
        }
        /// <summary>
        /// A collection's views are loaded once and stay on the collection, so reselecting it does
        /// not reload them and unsaved edits survive switching. DisplayChartViews is a separate
        /// copy, which is why AddNewView and DeleteView update both lists.
        /// </summary>
        public ChartViewCollectionConfig SelectedChartViewCollection
        {
            get { return _selectedChartViewCollection; }
            set
            {
                if (_selectedChartViewCollection != value)
                {
                    _selectedChartViewCollection = value;
                    if (_selectedChartViewCollection != null)
                    {
                        if (_selectedChartViewCollection.ChartViews == null)
                        {
                            // Only saved collections have stored views. A new or duplicated
                            // collection has no Id, or already has a list, and skips the load.
                            if (_selectedChartViewCollection.Id.HasValue)
                            {
                                _selectedChartViewCollection.ChartViews = new ObservableCollection<ChartViewConfig>(
                                    _viewManager.GetViews(_selectedChartViewCollection)
                                    .Select((item) => new ChartViewConfig(item, this)));
                                foreach (ChartViewConfig config in _selectedChartViewCollection.ChartViews)
                                {
                                    if (config.Channels != null)
                                    {
                                        foreach (ChartViewChannelConfig channel in config.Channels)
                                        {
                                            // Stored channel names are replaced by the live
                                            // channel's label when the Id matches. A stored
                                            // channel "Eng Speed" whose live channel is labelled
                                            // "RPM" shows as "RPM". Channels with no live match
                                            // keep their stored name.
                                            IChartableChannel liveChannel = Channels.Where((record) => record.ChannelInstance.Id == channel.Id).Select((x => x.ChannelInstance)).FirstOrDefault();
                                            if (liveChannel != null)
                                            {
                                                channel.Name = liveChannel.Label;
                                            }
                                        }
                                    }

                                }
                            }
                            else
                            {
                                _selectedChartViewCollection.ChartViews = new ObservableCollection<ChartViewConfig>();
                            }
                        }
                        DisplayChartViews = new ObservableCollection<ChartViewConfig>(_selectedChartViewCollection.ChartViews);
                        // An empty collection passes null, which clears the selected and current
                        // view. The overload iterates the selected collection's views, so it
                        // relies on the non-null collection set just above.
                        AdjustSelectedView(_selectedChartViewCollection.ChartViews.FirstOrDefault());
                    }
                    else
                    {
                        if (DisplayChartViews != null)
                        {
                            DisplayChartViews.Clear();
                        }
                    }
                    RaisePropertyChanged("SelectedChartViewCollection");
                    RaisePropertyChanged("DisplayChartViews");
                    RaisePropertyChanged("AvailableDisplayViews");
                    RefreshAssignedStatus();
                    AddNewViewCommand.RaiseCanExecuteChanged();
                    DeleteViewCommand.RaiseCanExecuteChanged();
                }
                // Runs even when the value is unchanged, so the dialog's Selected value and the Ok
                // command stay in step with every assignment.
                Selected = _selectedChartViewCollection;
                OkCommand.RaiseCanExecuteChanged();
            }
           
        }

        /// <summary>
        /// After a channel is removed from one view, it is still marked assigned if any view in the
        /// selected collection holds a channel with the same Id. For example, channel 7 in views A
        /// and B, removed from A, stays assigned because of B. The channel must already be out of
        /// its view's list, or it counts itself. The method does nothing when no collection is
        /// selected.
        /// </summary>
        private void RefreshChannelAssignedStatus(ChartViewChannel chartViewChannel)
        {
            bool assigned = false;
            if (_selectedChartViewCollection != null)
            {
                if (_selectedChartViewCollection.ChartViews != null) {
                    foreach (ChartViewConfig config in _selectedChartViewCollection.ChartViews)
                    {
                        if (config.Channels.FirstOrDefault((c) => chartViewChannel.Id == c.Id) != null)
                        {
                            assigned = true;
                            break;
                        }
                    }
                }
                foreach (var item in Channels)
                {
                    if (item.ChannelInstance.Id == chartViewChannel.Id)
                    {
                        item.AssignedToView = assigned;
                    }
                }
            }
        }

        /// <summary>
        /// Full recompute. It clears every mark, then marks each channel whose Id appears in any
        /// view of the selected collection.
        /// </summary>
        private void RefreshAssignedStatus()
        {
            foreach (var item in Channels)
            {
                item.AssignedToView = false;
            }
            if (_selectedChartViewCollection != null && _selectedChartViewCollection.ChartViews != null)
            {
                foreach (var cfg in _selectedChartViewCollection.ChartViews)
                {
                    var assignedChannels = cfg.Channels.Select(x => x.Id);
                    foreach (var assignedChannel in Channels.Where((x) => assignedChannels.Contains(x.ChannelInstance.Id)).ToList())
                    {
                        assignedChannel.AssignedToView = true;
                    }
                }
            }
        }

        /// <summary>
        /// One tree item per collection with a non-empty name, tagged with the collection. It is
        /// built only from the collections present at construction.
        /// </summary>
        private void InitTreeList()
        {
            TreeItemCollection = new ObservableCollection<ViewTreeModelItem>();

            foreach (var coll in ChartViewCollections)
            {
                if (string.IsNullOrEmpty(coll.Name))
                {
                    continue;
                }
                ViewTreeModelItem item = new ViewTreeModelItem();
                item.Tag = coll;
                item.Title = coll.Name;
                TreeItemCollection.Add(item);
            }
        }                
        
        public ObservableCollection<ChartableChannelViewModel>  Channels {get;}

        public ObservableCollection<ChartViewCollectionConfig> ChartViewCollections {get; set;}

        /// <summary>
        /// Replaced on each selection change. The property raises no notification of its own, so
        /// the selection setter raises "DisplayChartViews".
        /// </summary>
        public ObservableCollection<ChartViewConfig> DisplayChartViews
        {
            get; set;
        }

        private List<ChartViewCollectionConfig> _deletedViewCollections { get; set; }

        private List<ChartViewConfig> _deletedViews { get; set; }

        private List<ChartViewChannelConfig> _deletedChannels { get; set; }

        private ChartViewChannelConfig _selectedViewChannel;

        /// <summary>
        /// The setter routes to the channel overload of AdjustSelectedView, which notifies only on
        /// a real change.
        /// </summary>
        public ChartViewChannelConfig SelectedViewChannel
        {
            get { return _selectedViewChannel; }
            set
            {
                AdjustSelectedView(value);
            }
        }

        private ChartViewConfig _selectedChartView;

        /// <summary>
        /// Setting this also makes the view the target for added channels.
        /// </summary>
        public ChartViewConfig SelectedView
        {
            get { return _selectedChartView; }
            set
            {
                AdjustSelectedView(value);
            }
        }

        /// <summary>
        /// Stores the selected view channel and raises "SelectedViewChannel" only when the
        /// reference changes.
        /// </summary>
        private void AdjustSelectedView(ChartViewChannelConfig newSelectedView)
        {
            if (_selectedViewChannel != newSelectedView)
            {
                _selectedViewChannel = newSelectedView;
                RaisePropertyChanged("SelectedViewChannel");
            }
        }

        /// <summary>
        /// _currentChartView is replaced before ClearCurrentSelection runs, so that call unmarks
        /// the new view. The loop then marks only the matching view in the selected collection. An
        /// old current view from another collection would keep its flag. A selected collection with
        /// a view list must exist.
        /// </summary>
        private void AdjustSelectedView(ChartViewConfig newSelectedView)
        {
            _selectedChartView = newSelectedView;
            _currentChartView = newSelectedView;
            ClearCurrentSelection();
            foreach (var view in _selectedChartViewCollection.ChartViews)
            {
                view.IsSelected = _selectedChartView == view;
            }
            RaisePropertyChanged("SelectedView");
        }
        /// <summary>
        /// Returns a fresh list copy on each read. The selection setter raises a change for it.
        /// </summary>
        public List<ChartViewConfig> AvailableDisplayViews
        {
            get
            {
                return DisplayChartViews.ToList();
            }
        }

        /// <summary>
        /// Channel configs get a move effect with no target adorner. The default handler still runs
        /// for every kind of dragged data.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        //https://gongsolutions.github.io/WPF_DragDrop/
        {
            if (dropInfo.Data is ChartViewChannelConfig)
            {
                dropInfo.DropTargetAdorner = null;
                dropInfo.Effects = DragDropEffects.Move;
            }
            GongSolutions.Wpf.DragDrop.DragDrop.DefaultDropHandler.DragOver(dropInfo);
        }
        /// <summary>
        /// Nothing is inserted into a target; dropping a channel only takes it out of its source
        /// list. It acts only when the source is an ObservableCollection&lt;ChartViewChannel&gt;.
        /// Saved channels (Exists) are queued for deletion on Ok.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            if (dropInfo.Data is ChartViewChannelConfig)
            {
                ChartViewChannelConfig droppedChannel = (ChartViewChannelConfig)dropInfo.Data;
                if (dropInfo.DragInfo.SourceCollection is ObservableCollection<ChartViewChannel> source)
                {
                    source.Remove(droppedChannel);
                    RefreshChannelAssignedStatus(droppedChannel);
                    if (droppedChannel.Exists)
                    {
                        _deletedChannels.Add(droppedChannel);
                    }
                }
            }
        }
        /// <summary>
        /// A null value becomes DBNull.Value, so an unsaved Id is sent as SQL NULL.
        /// </summary>
        private static void AddParameter(IDbCommand command, string name, object value)
        {
            IDbDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }
        /// <summary>
        /// If the database cannot be resolved, it returns without setting Result or closing. All
        /// steps share one try, so the first exception skips the rest, is logged, and the dialog
        /// still closes below. A delete that affects zero rows is logged and the loop continues.
        /// </summary>
        protected override void Ok()
        {
            var db = _iocContainer.Resolve<PritatiaUserDb>();
            if (db == null)
            {
                return;
            }
            try
            {
                // Channel rows go first, then views, then collections, so each row is removed
                // before the row it refers to through view_id or collection_id.
                foreach (ChartViewChannelConfig channel in _deletedChannels)
                {
                    string sql = $"delete from {ChartViewChannel.TableName} where channel_id=@channelId and view_id=@viewId";
                    using (IDbCommand command = db.Connection.CreateCommand())
                    {
                        command.CommandText = sql;
                        AddParameter(command, "@channelId", channel.Id);
                        AddParameter(command, "@viewId", channel.ViewId);
                        if (command.ExecuteNonQuery() == 0)
                        {
                            _logger.Error($"delete channel:{channel}");
                        }
                    }
                }
                foreach (ChartViewConfig view in _deletedViews)
                {
                    string sql = $"delete from {ChartView.TableName} where id=@id and collection_id=@collectionId";
                    using (IDbCommand command = db.Connection.CreateCommand())
                    {
                        command.CommandText = sql;
                        AddParameter(command, "@id", view.Id);
                        AddParameter(command, "@collectionId", view.CollectionId);
                        if (command.ExecuteNonQuery() == 0)
                        {
                            _logger.Error($"delete view:{view}");
                        }

                    }
                }
                // Every editable collection is saved, changed or not, and so are all its loaded
                // views. Collections whose views were never loaded keep their stored views
                // untouched.
                foreach (ChartViewCollectionConfig viewCollection in ChartViewCollections)
                {
                    if (!Permissions.IsEditable(viewCollection))
                    {
                        continue; 
                    }

                    _viewManager.Save(viewCollection);
                    if (viewCollection.ChartViews != null)
                    {
                        int position = 0;
                        foreach (ChartViewConfig view in viewCollection.ChartViews)
                        {
                            // Relies on the Save call above having given the collection an Id;
                            // Id.Value throws otherwise. Positions are renumbered in list order,
                            // so three views get 0, 1 and 2.
                            view.CollectionId = viewCollection.Id.Value;
                            view.Position = position++;
                            _viewManager.Save(view);
                        }
                    }
                    // Preferences are copied from the source collection onto the duplicate. A
                    // failure is logged here, so the remaining collections are still saved.
                    if (viewCollection.IsDuplicate)
                    {
                        try 
                        { 
                            IPreferenceService prefSvc = _iocContainer.Resolve<IPreferenceService>();
                            if (prefSvc != null)
                            {
                                prefSvc.Copy(viewCollection.DuplicateBase, viewCollection, true);
                            }
                        } 
                        catch (Exception ex)
                        {
                            _logger.Error($"failed to duplicate collection preferences:{ex.Message}");
                        }
                    }
                }
                foreach (ChartViewCollectionConfig viewCollection in _deletedViewCollections)
                {
                    string sql = $"delete from {ChartViewCollection.TableName} where id=@id";
                    using (IDbCommand command = db.Connection.CreateCommand())
                    {
                        command.CommandText = sql;
                        AddParameter(command, "@id", viewCollection.Id);
                        if (command.ExecuteNonQuery() == 0)
                        {
                            _logger.Error($"delete collection:{viewCollection}");
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                _logger.Error($"Saving collections:{ex.Message}");
            }
            // Result is true only when a collection is selected.
            Selected = SelectedChartViewCollection;
            Result = Selected != null;
            base.Ok();
        }
        public DelegateCommand AddNewViewCommand
        {
            get;
        }
        /// <summary>
        /// The new view goes into both the display list and the collection's list and becomes the
        /// target for added channels. It needs a selected collection with loaded views, which the
        /// selection setter guarantees.
        /// </summary>
        private void AddNewView()
        {
            if (!Permissions.IsEditable(_selectedChartViewCollection))
            {
                return;
            }

            ChartViewConfig view = new ChartViewConfig("New View", this);

            DisplayChartViews.Add(view);
            _selectedChartViewCollection.ChartViews.Add(view);
            SetMostRecentView(view);
            RaisePropertyChanged("Selected");
        }
        /// <summary>
        /// Asks through the WPF MessageBox directly. An unsaved view (no Id) is simply dropped, and
        /// a saved one is queued for Ok. The cast picks the ChartViewConfig overload, which clears
        /// both the selected and the current view.
        /// </summary>
        public void DeleteView(ChartViewConfig deletedView)
        {
            if (DisplayChartViews.Contains(deletedView))
            {
                if (MessageBox.Show($"Delete View: {deletedView.Name}?", "Delete Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    DisplayChartViews.Remove(deletedView);
                    _selectedChartViewCollection.ChartViews.Remove(deletedView);
                    if (deletedView.Id.HasValue)
                    {
                        _deletedViews.Add(deletedView);
                    }
                    if (deletedView == _currentChartView)
                    {
                        _currentChartView = null;
                        AdjustSelectedView((ChartViewConfig)null);
                    }
                }
            }

        }
        public DelegateCommand<ChartViewConfig> DeleteViewCommand
        {
            get;
        }
        /// <summary>
        /// A null parameter or a non-editable collection is ignored.
        /// </summary>
        private void DoDeleteViewCommand(ChartViewConfig channelView)
        {
            if (channelView == null || !Permissions.IsEditable(_selectedChartViewCollection))
            {
                return;
            }
            DeleteView(channelView);
        }
        public ICommand DuplicateCollectionCommand
        {
            get;
        }
        /// <summary>
        /// The selected collection is passed along with the new record from NewFrom, and the copy's
        /// name gets " Copy" appended, so "Track" becomes "Track Copy". The views are copied from
        /// the source's loaded list. The copy has no Id, so Ok saves it as new. No permission check
        /// runs, so a read-only collection can be copied.
        /// </summary>
        private void DuplicateCollection()
        {
            if (SelectedChartViewCollection != null)
            {
                ChartViewCollectionConfig newColl = new ChartViewCollectionConfig(_viewManager.NewFrom(SelectedChartViewCollection), 
                    SelectedChartViewCollection) 
                { Name = $"{SelectedChartViewCollection.Name} Copy" };
                newColl.ChartViews = new ObservableCollection<ChartViewConfig>();
                foreach (var v in _viewManager.DuplicateViewsFrom(SelectedChartViewCollection.ChartViews.ToArray()))
                {
                    newColl.ChartViews.Add(new ChartViewConfig(v, this));
                }
                ChartViewCollections.Add(newColl);
                // The selection setter below still makes the first view the selected and current
                // view.
                SetMostRecentView(newColl.ChartViews.FirstOrDefault());
                SelectedChartViewCollection = newColl;
                RaisePropertyChanged("Selected");
                RaisePropertyChanged("ChartViewCollections");
                AddNewViewCommand.RaiseCanExecuteChanged();
                DeleteViewCommand.RaiseCanExecuteChanged();
            }
        }
        public ICommand AddNewViewCollectionCommand
        {
            get;
        }
        /// <summary>
        /// Post-incremented, so the names run "New Collection 1", "New Collection 2" and so on
        /// within one dialog.
        /// </summary>
        private int _runningNewCollectionCount = 1;
        /// <summary>
        /// The new collection has no Id, so the setter gives it an empty view list. AddNewView then
        /// adds a first view if permissions allow.
        /// </summary>
        private void AddNewViewCollection()
        {
            ChartViewCollectionConfig coll = new ChartViewCollectionConfig($"New Collection {_runningNewCollectionCount++}");
            ChartViewCollections.Add(coll);
            RaisePropertyChanged("ChartViewCollections");
            SelectedChartViewCollection = coll;
            AddNewViewCommand.RaiseCanExecuteChanged();
            AddNewView();
        }
        public ICommand DeleteViewCollectionCommand
        {
            get;
        }
        /// <summary>
        /// Confirms through the message box service. Unsaved collections are only removed from the
        /// list. After removal, FindNextCollectionSelection picks the log's last collection if it
        /// is still present, otherwise the first one.
        /// </summary>
        private void DeleteViewCollection()
        {
            if (!Permissions.IsEditable(_selectedChartViewCollection))
            {
                return;
            }
            string msg = $"Delete View Collection: {_selectedChartViewCollection.Name}?";
            MessageBoxResultCodes dialogResult =  _messageBoxService.Show(msg, "Delete Confirmation", MessageBoxButtonOptions.YesNo);
            if ( dialogResult == MessageBoxResultCodes.Yes)
            {
                // Only saved collections are queued for deletion. If the log was using it, the
                // remembered last collection is cleared so that the next selection falls back to
                // the first remaining one.
                if (_selectedChartViewCollection.Id.HasValue)
                {
                    _deletedViewCollections.Add(_selectedChartViewCollection);
                    if (_selectedChartViewCollection.Equals(_log.LastCollection))
                    {
                        _log.LastCollection = null;
                    }
                }
                ChartViewCollections.Remove(_selectedChartViewCollection);
                SelectedChartViewCollection = FindNextCollectionSelection();
                RaisePropertyChanged("ChartViewCollections");
            }
        }
        public ICommand AddChannelToLatestViewCommand
        {
            get;
        }
        /// <summary>
        /// The new channel config carries the live channel's Id, label and product. Nothing is
        /// added when no current view exists, for example after its view was deleted; the attempt
        /// is only logged.
        /// </summary>
        private void AddChannelToLatestView(ChartableChannelViewModel parameter)
        {
            if (!Permissions.IsEditable(_selectedChartViewCollection))
            {
                return;
            }
            if (_currentChartView != null)
            {
                ChartViewChannelConfig channelCfg = new ChartViewChannelConfig(parameter.ChannelInstance.Id, parameter.ChannelInstance.Label, _currentChartView) { Product = parameter.Source.Product };
                _currentChartView.Channels.Add(channelCfg);
                parameter.AssignedToView = true;
            }
            else
            {
                _logger.Error("Attempted to assign channel, no available view");
            }
         }
        public ICommand AutoFillCommand
        {
            get;
        }
        private void AutoFillChannels()
        {

        }           
        public ICommand ClearCommand
        {
            get;set;
        }
        /// <summary>
        /// Unmarks only the current view; other views keep their flags.
        /// </summary>
        private void ClearCurrentSelection()
        {
            if (_currentChartView != null)
            {
                _currentChartView.IsSelected = false;
            }
        }
        /// <summary>
        /// Unlike AdjustSelectedView, this changes only the target view and its mark, not
        /// SelectedView, so the two can differ.
        /// </summary>
        private void SetMostRecentView(ChartViewConfig chartView)
        {
            ClearCurrentSelection();
            _currentChartView = chartView;
            if (_currentChartView != null)
            {
                _currentChartView.IsSelected = true;
            }
        }

        public ICommand DeleteSelectedChannelCommand
        {
            get; private set;
        }
        private void DeleteSelectedChannel(ChartViewCollectionConfig chartViewCollectionConfig)
        {

        }
        /// <summary>
        /// A channel taken out of a view: saved ones are queued for deletion, as a drag-out does.
        /// </summary>
        internal void ChannelRemoved(ChartViewChannelConfig channel)
        {
            // Assignment is recomputed from the views' current lists, so the channel should
            // already be out of its view.
            RefreshChannelAssignedStatus(channel);
            if (channel.Exists)
            {
                _deletedChannels.Add(channel);
            }
        }
        public DelegateCommand<ChartViewConfig> ChartViewSelectedCommand
        {
            get; private set;
        }
        private void DoChartViewSelectedCommand(ChartViewConfig selection)
        {
            // the view property should call this code
            SetMostRecentView(selection);
        }
    }
}
