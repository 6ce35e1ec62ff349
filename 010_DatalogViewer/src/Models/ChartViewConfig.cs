/*
 * Represents one chart view being edited in the channel view management dialog. It holds the
 * view's channels as ChartViewChannelConfig entries, accepts channels dragged onto it, and offers
 * commands to delete the view or its selected channel. Selection lives in the parent view model,
 * so ViewName, SelectedViewChannel and TriggerSelectionUpdate all write through to the parent.
 * Drops are accepted from three kinds of data: channel configs being moved, chartable channels,
 * and chartable channel view models. Init must run first in both constructors, because it resolves
 * the permission service and builds both commands.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop;
using Pritatia.Efi;
using Pritatia.Efi.Resources;
using Pritatia.Efi.Datalog.Charts;
using Pritatia.Efi.Datalog.Charts.Views;
using Pritatia.Efi.Database;
using Pritatia.Efi.Sdk;
using Prism.Ioc;
using Prism.Commands;
using DatalogViewer.Dialog.ViewModels;

namespace DatalogViewer.Models
{
    public class ChartViewConfig : ChartView, IDropTarget
    {
        protected ChannelViewManagementViewModel _parent;

        private bool _isSelected;

        private IPermissionService Permissions { get; set;  }

        /// <summary>
        /// Resolves the permission service from the parent's container and creates both commands.
        /// Each command's can-execute check returns false for the default view, so neither command
        /// can run against it.
        /// </summary>
        private void Init(ChannelViewManagementViewModel parent)
        {
            this._parent = parent;
            this.Permissions = parent._iocContainer.Resolve<IPermissionService>();

            //Setup Commands
            this.DeleteViewCommand = new DelegateCommand(DeleteView, () => { return !this.IsDefault; });
            this.DeleteSelectedChannelCommand = new DelegateCommand(DeleteSelectedChannel, () => { return !this.IsDefault; });
        }

        /// <summary>
        /// Starts an empty view. The name is written to the base field _name rather than through
        /// the Name property.
        /// </summary>
        public ChartViewConfig(string name, ChannelViewManagementViewModel parent)
        {
            this.Init(parent);
            _name = name;
        }

        /// <summary>
        /// Copies an existing view, then adds one labelled config per channel of that view. Each
        /// channel id is looked up among the chartable channels of the parent log's primary data.
        /// An id that is not found gets a label built from the id itself.
        /// </summary>
        public ChartViewConfig(ChartView view, ChannelViewManagementViewModel parent) : base(view)
        {
            this.Init(parent);
            _name = view.Name;
            foreach( var channel in view.Channels )
            {
                // Takes the first chartable channel with a matching id. When the log has no such
                // channel this is null, which sends GetChannelLabel down its fallback path.
                IChartableChannel channelData = this._parent.Log.Primary.Channels
                    .Where((item) => item is IChartableChannel)
                    .Select((item) => item as IChartableChannel)
                    .Where((item) => item.Id == channel.Id).FirstOrDefault() as IChartableChannel;

                this.Channels.Add(new ChartViewChannelConfig(channel, this.GetChannelLabel(channelData, channel.Id)));
            }
        }

        /// <summary>
        /// Uses the live channel's label when one is given. Otherwise it builds a class prefix
        /// followed by a name from the product database. For example, a known IO-class id yields
        /// "IO " plus the database label, and an extended id whose channel is None yields "Ext
        /// Unknown". An id of any other class gets no prefix.
        /// </summary>
        private string GetChannelLabel(IChartableChannel channelData, uint srcId)
        {
            string label = string.Empty;
            if (channelData != null)
            {
                label = channelData.Label;
            }
            else
            {
                ChannelClasses chClass = ChannelBitConverter.ToChannelClass(srcId);
                Pritatia.Efi.Sdk.Channels channel = ChannelBitConverter.ToChannel(srcId);

                if (chClass == ChannelClasses.IoChannel)
                {
                    label = "IO ";
                }
                else if (chClass == ChannelClasses.ExtendedChannel)
                {
                    label = "Ext ";
                }

                if (channel == Pritatia.Efi.Sdk.Channels.None)
                {
                    label += "Unknown";
                }
                else
                {
                    PritatiaProductDb productDB = this._parent._iocContainer.Resolve<PritatiaProductDb>();
                    // Looks the channel up for any core type and any product. A null result falls
                    // through to "Unknown".
                    Pritatia.Efi.Database.Objects.Channel info = Pritatia.Efi.Database.IO.ChannelReader.Read(channel, CoreTypes.Any, Products.Any, productDB);

                    if (info != null)
                    {
                        label += info.Label;
                    }
                    else
                    {
                        label += "Unknown";
                    }
                }
            }

            return label;
        }

        /// <summary>
        /// Setting the name also makes this view the parent's selected view.
        /// </summary>
        public string ViewName
        {
            get
            {
                return this.Name;
            }
            set
            {
                this.Name = value;
                if (this._parent != null)
                {
                    this._parent.SelectedView = this;
                }
            }
        }

        /// <summary>
        /// Stored on the parent, so all views of that parent share one selected channel. It reads
        /// null when there is no parent. The setter raises the change notification even when there
        /// is no parent.
        /// </summary>
        public ChartViewChannelConfig SelectedViewChannel
        {
            get
            {
                return this._parent?.SelectedViewChannel;
            }
            set
            {
                if ( this._parent != null ) this._parent.SelectedViewChannel = value;
                RaisePropertyChanged("SelectedViewChannel");
            }
        }

        /// <summary>
        /// Raises the change notification on every assignment, including when the value is
        /// unchanged.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }
            set
            {
                this._isSelected = value;
                this.RaisePropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Decides whether a drag may land on this view. The dragged item's channel id is taken
        /// from whichever of the three accepted types it is; any other data leaves dropInfo
        /// untouched. Reordering within this view's own channel list is always allowed. A channel
        /// from elsewhere is accepted only if this view does not already hold that id and the
        /// parent's selected collection is editable.
        /// </summary>
        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            int? dataID = null;
            if(dropInfo.Data is ChartViewChannelConfig config)
            {
                dataID = (int)config.Id;
            }
            else if( dropInfo.Data is IChartableChannel chartable)
            {
                dataID = (int)chartable.Id;
            }
            else if( dropInfo.Data is ChartableChannelViewModel chartableModel && chartableModel.ChannelInstance != null )
            {
                dataID = (int)chartableModel.ChannelInstance.Id;
            }

            if ( dataID != null )
            {
                if (dropInfo.DragInfo.SourceCollection == this.Channels)
                {
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                    dropInfo.Effects = System.Windows.DragDropEffects.Move;
                }
                else
                {
                    bool contains = false;
                    foreach (ChartViewChannelConfig channel in this.Channels)
                    {
                        if (channel.Id == dataID)
                        {
                            contains = true;
                            break;
                        }
                    }

                    if (!contains && this.Permissions.IsEditable(this._parent.SelectedChartViewCollection))
                    {
                        dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                        dropInfo.Effects = System.Windows.DragDropEffects.Move;
                    }
                    else
                    {
                        // Refused drops show no effect. The explanatory text is set only when the
                        // selected collection is a default one.
                        dropInfo.Effects = System.Windows.DragDropEffects.None;

                        if ( this._parent.SelectedChartViewCollection.IsDefault )
                        {
                            dropInfo.EffectText = "Cannot modify default collections";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the dropped channel into the target list. The target list is the drop's target
        /// collection, or failing that the target item itself; in the second case the channel is
        /// always appended. An insert index at or past the end also appends: with 5 items, index 5
        /// adds the channel as the sixth.
        /// </summary>
        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            bool addToEnd = false;
            var destinationCollection = dropInfo.TargetCollection as System.Collections.ObjectModel.ObservableCollection<ChartViewChannel>;
            if ( destinationCollection == null )
            {
                destinationCollection = dropInfo.TargetItem as System.Collections.ObjectModel.ObservableCollection<ChartViewChannel>;
                addToEnd = true;
            }

            if (dropInfo.Data is ChartViewChannelConfig dragConfig)
            {
                if (destinationCollection == null) return;

                // The moved config is removed from its source list before it is added, so the same
                // object is never held twice in one list.
                var sourceCollection = (dropInfo.DragInfo.SourceCollection as System.Collections.ObjectModel.ObservableCollection<ChartViewChannel>);

                //Remove old
                sourceCollection?.Remove(dragConfig);

                //Add new
                if (addToEnd || dropInfo.InsertIndex >= destinationCollection.Count)
                {
                    destinationCollection.Add(dragConfig);
                }
                else
                {
                    destinationCollection.Insert(dropInfo.InsertIndex, dragConfig);
                }
            }
            else if ( dropInfo.Data is IChartableChannel chartable )
            {
                if (destinationCollection == null) return;

                // A chartable channel is wrapped in a new config that carries its id and its
                // current label.
                ChartViewChannelConfig configToInsert = new ChartViewChannelConfig(chartable.Id, chartable.Label, this);

                if (addToEnd || dropInfo.InsertIndex >= destinationCollection.Count)
                {
                    destinationCollection.Add(configToInsert);
                }
                else
                {
                    destinationCollection.Insert(dropInfo.InsertIndex, configToInsert);
                }
            }
            else if ( dropInfo.Data is ChartableChannelViewModel chartableModel && chartableModel.ChannelInstance != null )
            {
                // A view-model drop also copies the source product onto the new config. It marks
                // the view model as assigned to a view, and that marking happens before the
                // target-list check.
                ChartViewChannelConfig configToInsert = new ChartViewChannelConfig(chartableModel.ChannelInstance.Id, chartableModel.ChannelInstance.Label, this);
                configToInsert.Product = chartableModel.Source.Product;

                chartableModel.AssignedToView = true;

                if (destinationCollection != null)
                {
                    if (addToEnd || dropInfo.InsertIndex >= destinationCollection.Count)
                    {
                        destinationCollection.Add(configToInsert);
                    }
                    else
                    {
                        destinationCollection.Insert(dropInfo.InsertIndex, configToInsert);
                    }
                }
            }
        }

        public ICommand DeleteViewCommand { get; private set;  }

        private void DeleteView()
        {
            /* Needs to tell the parent to delete the view and update accordingly */

            this._parent.DeleteView(this);
        }

        public ICommand DeleteSelectedChannelCommand { get; private set;  }

        /// <summary>
        /// Removes the parent's selected channel from this view. The parent is told only when the
        /// removal actually took out an entry, so a selected channel that belongs to another view
        /// is left alone.
        /// </summary>
        private void DeleteSelectedChannel()
        {
            var channel = this.SelectedViewChannel;
            if (this.Channels != null && channel != null && this.Channels.Remove(channel))
            {
                this._parent.ChannelRemoved(channel);
            }
        }


        /// <summary>
        /// Makes this view the parent's selected view without changing anything else; it does
        /// nothing when there is no parent.
        /// </summary>
        internal void TriggerSelectionUpdate()
        {
            if ( this._parent != null )
            {
                this._parent.SelectedView = this;
            }
        }
    }
}
