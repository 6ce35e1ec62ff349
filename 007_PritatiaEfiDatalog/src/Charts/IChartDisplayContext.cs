/*
 * Shared chart display state that views observe through property change notifications. It holds
 * the selected and pointer times, the selected channels, and an optional time range window. It
 * also holds the loaded chart data, with a primary set and the full set used when comparing.
 */
using Pritatia.Efi.Datalog.Charts.Views;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Pritatia.Efi.Datalog.Charts
{
    public interface IChartDisplayContext : INotifyPropertyChanged
    {
        double SelectedTime { get; set; }
        double PointerTime { get; set; }

        IChartableChannel SelectedItem { get; set; }

        ChartData Selected { get; set; }

        bool RangeWindowEnable { get; set; }

        void SetRange(double start, double end);
        double RangeStartTime { get; set; }
        double RangeEndTime { get; set; }
        ObservableCollection<IChartableChannel> SelectedItems { get; }

        bool Comparing { get; }
        ChartData Primary { get; }
        ChartData[] DataSet { get; }
    }
}
