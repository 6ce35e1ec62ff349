/*
 * Shows every chartable channel from all of a log's data sets in one list, with no backing
 * ChartView. Each channel is hidden, along with its axis, as it is collected. The view always
 * reports itself as expanded, ignores visibility assignments, does nothing in ReorderingChannels,
 * and switches Editable off.
 */
using Pritatia.Efi.Datalog.Charts;
using Pritatia.Efi.Datalog.Charts.Channels;
using Pritatia.Efi.Datalog.Charts.Preferences;
using Pritatia.Efi.Datalog.Charts.Views;
using Pritatia.Efi.Database;
using Prism.Ioc;
using System.Collections.ObjectModel;

namespace DatalogViewer.ViewModels
{
    public class ZeroFilterChannelViewViewModel
        : BaseChannelViewViewModel
    {
        #region IChartView Implementation
        public ObservableCollection<IChartableChannel> ChartableChannels { get; set; }

        public ZeroFilterChannelViewViewModel(BaseLogViewViewModel log,
                                                IPreferenceService prefService,
                                                IContainerExtension container) : 
            base(log, null, container)
        {
            ChartableChannels = new ObservableCollection<IChartableChannel>();

            for (int i = 0; i < log.DataSet.Length; i++)
            {
                ChartData set = log.DataSet[i];

                if (set != null)
                {
                    foreach (object channelSource in set.Channels)
                    {
                        IChartableChannel chartable = channelSource as IChartableChannel;

                        if (chartable != null)
                        {
                            chartable.Visible = false;
                            chartable.AxisVisible = false;
                            ChartableChannels.Add(chartable);
                        }
                    }
                }

            }
            // Set after the base constructor has already checked permissions. This disables
            // channel configuration and means RegisterChannelPropertyChanges would add no
            // handlers.
            Editable = false;

        }


        public override int Visibility { get { return ChartView.Status_Expanded; } set {; } }
        public override bool ShowVisibilityToggle
        {
            get
            {
                return true;
            }
        }
        #endregion










        public override string ToString()
        {
            return "chvw:(all)";
        }

        protected override void ReorderingChannels(int fromIndex, int toIndex)
        {
        }
        /// <summary>
        /// There is nothing to remove, because with Editable false no handlers get registered.
        /// </summary>
        protected override void UnregisterAllChannelPropertyChanges() { }
    }
}
