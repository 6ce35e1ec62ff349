/*
 * Collects every scalar datalog channel from all sources of a chart log into one observable list
 * for a scatter plot titled Scatter Plot View.
 */
using System.Collections.ObjectModel;

using Pritatia.Efi.Datalog.Charts.Channels;

namespace Pritatia.Efi.Datalog.Charts
{
    public class ScatterPlotViewModel
    {
        public ObservableCollection<ScalarDatalogChannel> Channels { get; internal set; }

        public string Title { get; private set; }

        public ScatterPlotViewModel(ChartData datalog)
        {
            Channels = new ObservableCollection<ScalarDatalogChannel>();
            // The typed foreach casts each source, so every source must be a ScalarChannelSource
            // or the loop throws.
            foreach (ScalarChannelSource source in datalog.Sources)
            {
                foreach (var channel in source.Channels)
                {
                    if (channel is ScalarDatalogChannel dlChannel) Channels.Add(dlChannel);
                }
            }

            Title = $"Scatter Plot View";
        }
    }
}
