namespace Pritatia.Efi.Charts
{
    public enum ApperanceTheme
    {
        Dark,
        Light
    }

    public enum ZoomMode
    {
        Off,
        Time,
        Values,
        Both
    }

    /// <summary>
    /// A concrete object of this kind
    /// represeents a cfgdata source
    /// of looks, crud, limits, bounds,
    /// restrictions, etc.
    /// </summary>
    public interface IChartSettings
    {
        /// <summary>
        /// Colour scheme of the chart.
        /// </summary>
        ApperanceTheme Theme { get; set; }
        bool ShowDataMarkers { get; set; }
        bool ShowYAxisGridLines { get; set; }
        bool ShowXAxisGridLines { get; set; }
        /// <summary>
        /// Width of the vertical cursor.
        /// </summary>
        int CursorWidth { get; set; } // Vertical cursor
        bool CursorTrack { get; set; }
        bool MouseHighlightSeries { get; set; }
        /// <summary>
        /// Which axes the mouse wheel zooms: none, time, values, or both.
        /// </summary>
        ZoomMode WheelZoomMode { get; set; }
        bool LabelOnChart { get; set; }
        bool ValueOnChart { get; set; }
    }
}
