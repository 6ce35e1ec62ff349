/*
 * A named chart view with flags for visibility, stats and range, a group and position for layout,
 * and its channels.
 */
using Pritatia.Efi.Resources;
using System.Collections.ObjectModel;

namespace Pritatia.Efi.Datalog.Charts.Views
{
    public interface IChartView
    {
        string Name { get; set; }
        int Visibility { get; set; }
        bool IsStatsVisible { get; set; }
        bool IsRangeVisible { get; set; }
        int Group { get; set; }
        int Position { get; set; }

        ObservableCollection<ChartViewChannel> Channels { get; }
    }
}
