/*
 * The contract for a channel as drawn on a chart: its id, index and label, selection state, and
 * display settings.
 */
using System.Windows.Media;

namespace Pritatia.Efi.Datalog.Charts
{
    /// <summary>
    /// An item that is charted.
    /// </summary>
    public interface IChartableChannel
    {
        uint Id { get; }

        int Index { get; }
    
        string Label { get; set; }

        /// <summary>
        /// These settings are nullable so each can be left unset, and ChartDefaults defines a
        /// default value for every one of them.
        /// </summary>
        bool? Visible { get; set; }

        Color? Color { get; set; }
        ChartLineStyle? LineStyle { get; set; }
        DataPointStyle? PointStyle { get; set; }

        int? Weight { get; set; }
        int? Smoothing { get; set; }

        double? Min { get; set; }
        double? Max { get; set; }
        string Units { get; set; }
        string Format { get; set; }
        bool? AutoScale { get; set; }

        bool? AxisVisible { get; set; }
        AxisOrientation? AxisOrientation { get; set; }
        bool IsSelected { get; set; }
    }
}
