/*
 * Holds compile-time defaults for chart behaviour, read by DefaultChartSettings to build its fixed
 * values.
 */
namespace Pritatia.Efi.Charts
{
    internal class ChartDefaults
    {
        internal const int DefaultMaxPreviousZooms = 5;

        internal const bool DefaultShowMarkers = false;

        internal const bool DefaultYAxisGridLines = false;

        internal const bool DefaultXAxisGridLines = false;

        /// <summary>
        /// Smallest X scale value, kept as a double constant.
        /// </summary>
        internal const double DefaultMinimumXScale = 0.001;

        internal const int DefaultCursorWidth = 3;

        internal const bool DefaultMouseHighlight = false;

        internal const bool DefaultCursorTrack = false;

        /// <summary>
        /// Mouse-wheel zoom defaults to the Time member of ZoomMode.
        /// </summary>
        internal const ZoomMode DefaultWheelZoomMode = ZoomMode.Time;

        internal const bool DefaultLabelOnChart = false;

        internal const bool DefaultValueOnChart = false;
    }
}
