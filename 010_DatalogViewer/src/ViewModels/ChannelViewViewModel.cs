/*
 * Builds the list of chartable channels for one saved chart view and keeps the view's persisted
 * channel order in step with drag reordering. The constructor pairs each channel the view lists
 * with the primary chart data's channel of the same Id. If the log has no such channel, it uses an
 * AbsentScalarChannel placeholder instead. It subscribes to the property changes of each matched
 * channel, and UnregisterAllChannelPropertyChanges later removes those subscriptions. Reordering
 * writes Order values on the view's ChartViewChannel entries and persists each one through
 * PersistProp.
 */
using Pritatia.Efi.Datalog.Charts;
using Pritatia.Efi.Datalog.Charts.Views;
using Prism.Ioc;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DatalogViewer.Models;
using Pritatia.Efi;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Database.IO;
using Pritatia.Efi.Datalog.Charts.Preferences;
using Pritatia.Efi.Database;
using Pritatia.Efi.Sdk;

namespace DatalogViewer.ViewModels
{
    public class ChannelViewViewModel : BaseChannelViewViewModel
    {
        public ObservableCollection<IChartableChannel> ChartableChannels { get; set; }

        public ChannelViewViewModel(BaseLogViewViewModel log, ChartView chartView, IContainerExtension container)
            : base(log, chartView, container)
        {
            ChartData prim = log.Primary;

            // Preferences of the log's last collection are read once here and are only passed to
            // placeholder channels.
            ICollectionPreferences colPreferences = _preferenceService.GetCollectionService(_log.LastCollection);
            ChartableChannels = new ObservableCollection<IChartableChannel>();
            foreach (ChartViewChannel chartChannel in Channels)
            {
                bool foundChannel = false;
                // Linear search by Id; the first matching IChartableChannel wins and any later
                // duplicate is ignored.
                for (int i = 0; i < prim.Channels.Count; i++)
                {
                    if (prim.Channels[i] is IChartableChannel channel && channel.Id == chartChannel.Id)
                    {
                        foundChannel = true;
                        RegisterChannelPropertyChanges(channel);
                        ChartableChannels.Add(channel);
                        break;
                    }
                }
                // A channel saved in the view but missing from the loaded log still gets a row,
                // built from the product database definition for that channel Id and product.
                if (!foundChannel)
                {
                    PritatiaProductDb productDb = container.Resolve<PritatiaProductDb>();
                    var channelDb = ChannelReader.Read(ChannelBitConverter.ToChannel(chartChannel.Id), CoreTypes.DATALOG, chartChannel.Product, productDb);
                    var source = new ScalarChannelSource(new DatalogChannelSourceIdentifier(chartChannel.Product), log.Primary);
                    ChartableChannels.Add(new AbsentScalarChannel(source, chartChannel.Id, 0, channelDb, colPreferences));
                }
            }
            // Subscribed after the loop, so the initial adds raise no notification; later adds or
            // removals refresh ShowVisibilityToggle.
            ChartableChannels.CollectionChanged += ChartableChannels_CollectionChanged;
        }

        private void ChartableChannels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(ShowVisibilityToggle));
        }

        // do not show toggle if no channels are present
        public override bool ShowVisibilityToggle => ChartableChannels != null && ChartableChannels.Count > 0;

        public override string ToString()
        {
            return $"chvw:{Name}(@:{Position}chrt:{Group}vis:{Visibility})";
        }

        /// <summary>
        /// Returns null when the view has no persisted entry with that Id, and SetNewOrder then
        /// does nothing.
        /// </summary>
        private ChartViewChannel GetDbViewChannel(IChartableChannel chartableChannel)
        {
            return _chartView.Channels.FirstOrDefault(v => v.Id == chartableChannel.Id);
        }

        private void SetNewOrder(IChartableChannel chartableChannel, int direction)
        {
            var chartViewChannel = GetDbViewChannel(chartableChannel);
            if (chartViewChannel != null)
            {
                // Shifts the stored Order relative to its current value rather than setting it
                // from the list index.
                chartViewChannel.Order += direction;
                PersistProp(chartViewChannel, nameof(chartViewChannel.Order));
            }
        }

        protected override void ReorderingChannels(int fromIndex, int toIndex)
        {
            if (toIndex > ChartableChannels.Count || fromIndex > ChartableChannels.Count || fromIndex == toIndex)
            {
                return;
            }
            try
            {
                var moveChannel = GetDbViewChannel(ChartableChannels[fromIndex]);
                if (moveChannel != null)
                {
                    // toIndex is an insert gap, so moving down lands one slot earlier: moving from
                    // 1 to 4 gives Order 3, then items 2 and 3 drop by one; moving from 4 to 1
                    // gives Order 1, then items 1 to 3 rise by one.
                    moveChannel.Order = toIndex - (fromIndex < toIndex ? 1 : 0);
                    PersistProp(moveChannel, nameof(moveChannel.Order));
                }

                if (fromIndex < toIndex)
                {
                    for (int i = fromIndex + 1; i < toIndex; i++)
                    {
                        SetNewOrder(ChartableChannels[i], -1);
                    }
                }
                else
                {
                    for (int i = toIndex; i < fromIndex; i++)
                    {
                        SetNewOrder(ChartableChannels[i], 1);
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, so orders persisted before the exception stay
                // changed.
                var logger = _container.Resolve<IPritatiaLogger>();
                if (logger != null)
                {
                    logger.Error($"svordr {this}.{e}");
                }
            }
        }

        protected override void UnregisterAllChannelPropertyChanges()
        {
            // Detaches the collection handler as well as each channel's property handler attached
            // by the constructor.
            ChartableChannels.CollectionChanged -= ChartableChannels_CollectionChanged;
            foreach (var channel in ChartableChannels)
            {
                UnregisterChannelPropertyChanges(channel);
            }
        }
    }
}
