/*
 * Implements IChartSettings with fixed values: a dark theme plus the ChartDefaults constants,
 * giving callers a baseline set of chart options.
 */
namespace Pritatia.Efi.Charts
{
    public class DefaultChartSettings : IChartSettings
    {
        /// <summary>
        /// Every setter in this class discards its value, so assignments have no effect and each
        /// getter keeps returning its default.
        /// </summary>
        public ApperanceTheme Theme { get => ApperanceTheme.Dark; set => _ = value; }

        public bool ShowDataMarkers { get => ChartDefaults.DefaultShowMarkers; set => _ = value; }

        public bool ShowYAxisGridLines { get => ChartDefaults.DefaultYAxisGridLines; set => _ = value; }

        public bool ShowXAxisGridLines { get => ChartDefaults.DefaultXAxisGridLines; set => _ = value; }

        public int CursorWidth { get => ChartDefaults.DefaultCursorWidth; set => _ = value; }

        public bool CursorTrack { get => ChartDefaults.DefaultCursorTrack; set => _ = value; }

        public bool MouseHighlightSeries { get => ChartDefaults.DefaultMouseHighlight; set => _ = value; }

        /// <summary>
        /// Wheel zoom always reports the Time mode from ChartDefaults.
        /// </summary>
        public ZoomMode WheelZoomMode { get => ChartDefaults.DefaultWheelZoomMode; set => _ = value; }

        public bool LabelOnChart { get => ChartDefaults.DefaultLabelOnChart; set => _ = value; }

        public bool ValueOnChart { get => ChartDefaults.DefaultValueOnChart; set => _ = value; }
    }
}
