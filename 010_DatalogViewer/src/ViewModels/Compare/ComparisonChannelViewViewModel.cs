/*
 * Lays out the channel list of one chart view while several logs are compared. For each view
 * channel found among the primary log's chartable channels, it builds a group with the matching
 * channel from every compared data set, using NonExistChartableChannel entries where
 * GroupComparison asks for them. It watches property changes on every group member. Clicking a
 * channel label toggles the left or right axis of the primary log's matching channel, even when a
 * compared copy was clicked.
 */
using Pritatia.Efi.Datalog.Charts;
using Pritatia.Efi.Datalog.Charts.Views;
using Pritatia.Efi.Resources;
using Prism.Ioc;
using System.Collections.ObjectModel;
using System.Linq;

namespace DatalogViewer.ViewModels.Compare
{
    public class ComparisonChannelViewViewModel: BaseChannelViewViewModel
    {
        /// <summary>
        /// Kept parallel to PrimaryChartables: group n belongs to primary channel n.
        /// </summary>
        public ObservableCollection<ObservableCollection<IChartableChannel>> ChartableCompareGroups { get; set; }

        public ObservableCollection<IChartableChannel> PrimaryChartables { get; set; }

        private ComparisonViewModel _comparisonVm;

        public ComparisonChannelViewViewModel(ComparisonViewModel comparisonLog, ChartView chartView, IContainerExtension container ) : base(comparisonLog, chartView, container)
        {
            this._comparisonVm = comparisonLog;
            this.ChartableCompareGroups = new ObservableCollection<ObservableCollection<IChartableChannel>>();
            this.PrimaryChartables = new ObservableCollection<IChartableChannel>();

            this.RebuildView();
        }

        /// <summary>
        /// A channel whose Index is non-zero is mapped back to the primary channel that ChartData
        /// considers equal to it. If none matches, the click does nothing.
        /// </summary>
        protected override void OnChannelLabelLeftClick(IChartableChannel channel)
        {
            //Find the primary
            IChartableChannel primary = channel;
            if( primary.Index != 0 )
            {
                primary = this._comparisonVm.Primary.Channels.Where((c) => ChartData.ChartableChannelEqual(primary, c))?.FirstOrDefault() as IChartableChannel;
            }

            if (primary != null)
            {
                ChartData.ToggleAxisVisibility(primary, AxisOrientation.Left);
            }
        }
        /// <summary>
        /// Same mapping as the left-click handler, but toggles the right axis.
        /// </summary>
        protected override void OnChannelLabelRightClick(IChartableChannel channel)
        {
            //Find the primary
            IChartableChannel primary = channel;
            if (primary.Index != 0)
            {
                primary = this._comparisonVm.Primary.Channels.Where((c) => ChartData.ChartableChannelEqual(primary, c))?.FirstOrDefault() as IChartableChannel;
            }

            if (primary != null)
            {
                ChartData.ToggleAxisVisibility(primary, AxisOrientation.Right);
            }
        }

        /// <summary>
        /// Clears every group and both lists, then walks the view's channels in order. A view
        /// channel with no chartable match in the primary log is skipped, so group positions follow
        /// only the matched channels. For example, view channels A, B and C with B missing from the
        /// primary give two groups: A, then C.
        /// </summary>
        private void RebuildView()
        {
            foreach (var collection in this.ChartableCompareGroups)
            {
                collection.Clear();
            }

            this.ChartableCompareGroups.Clear();
            this.PrimaryChartables.Clear();

            foreach (var chartChannel in _chartView.Channels)
            {
                bool found = false;
                for (int i = 0; !found && i < _comparisonVm.Primary.Channels.Count; i++)
                {
                    object c = _comparisonVm.Primary.Channels[i];

                    if (c is IChartableChannel channel && channel.Id == chartChannel.Id)
                    {
                        found = true;
                        var chartables = new ObservableCollection<IChartableChannel>();
                        // GroupComparison fills chartables from the data set. The callback
                        // supplies a NonExistChartableChannel with this channel's id for whatever
                        // index GroupComparison requests.
                        ChartData.GroupComparison(
                            channel,
                            _comparisonVm.DataSet,
                            chartables,
                            (int index) => new NonExistChartableChannel(channel.Id, index)
                        );

                        foreach (var chartable in chartables)
                        {
                            this.RegisterChannelPropertyChanges(chartable);
                        }

                        this.ChartableCompareGroups.Add(chartables);
                        this.PrimaryChartables.Add(channel);
                    }
                }
            }
        }

        /// <summary>
        /// Left empty, so a reorder request changes nothing in comparison mode.
        /// </summary>
        protected override void ReorderingChannels(int fromIndex, int toIndex)
        {
        }

        /// <summary>
        /// Unregisters every member of every group, matching the registrations made in RebuildView.
        /// </summary>
        protected override void UnregisterAllChannelPropertyChanges()
        {
            foreach (var chartable in this.ChartableCompareGroups)
            {
                foreach(var channel in chartable)
                {
                    this.UnregisterChannelPropertyChanges(channel);
                }
            }
        }

        /// <summary>
        /// The visibility toggle is offered only once at least one comparison group exists.
        /// </summary>
        public override bool ShowVisibilityToggle
        {
            get
            {
                return ( this.ChartableCompareGroups != null && this.ChartableCompareGroups.Count > 0);
            }
        }
    }
}
