/*
 * Holds the chart display options as bindable properties, so a bound view refreshes when an option
 * changes. It also moves those options to and from a key-value settings store. An instance is
 * filled from another IChartSettings, or read from ISettings under short string keys. It can be
 * written back with Save, or pushed into another instance with CopyTo. The two enum options are
 * stored as ints, so the store only ever holds int and bool values.
 */
using Pritatia.Efi.Charts;
using Pritatia.Efi.UserSettings;
using Prism.Mvvm;

namespace DatalogViewer.Models
{
    public class ChartSettings : BindableBase, IChartSettings
    {
        #region Index Settings
        #region Theme
        /// <summary>
        /// Each option has one key like this. The loading constructor and Save must use the same
        /// key for an option, or a saved value will not come back on the next load.
        /// </summary>
        private const string AppThemeKey = "chrtThm";

        /// <summary>
        /// Kept as an enum here but stored as its int value; the loading constructor casts it back.
        /// </summary>
        private ApperanceTheme _theme;
        #endregion
        #region ShowMarkers
        private const string ShowMarkersKey = "chrtShwMrk";

        private bool _showDataMarkers;
        #endregion
        #region ShowGridlines
        private const string ShowYAxisGridLinesKey = "chrtShwYGrdLns";

        private bool _showYAxisGridLines;

        private const string ShowXAxisGridLinesKey = "chrtShwXGrdLns";

        private bool _showXAxisGridLines;
        #endregion
        #region Cursor Width
        private const string CursorWidthKey = "chrtCurWdth";

        private int _cursorWidth;
        #endregion
        #region Cursor Track
        private const string CursorTrackKey = "chrtCurTrck";

        private bool _cursorTrack;
        #endregion
        #region Mouse Higlight
        private const string MouseHighlightKey = "chrtMusHigh";

        private bool _mouseHighlight;
        #endregion
        #region Wheel Zoom Mode
        private const string WheelZoomModeKey = "chrtMusZM";

        /// <summary>
        /// Persisted as an int and read back with a fallback of 1 when the key is absent.
        /// </summary>
        private ZoomMode _wheelZoomMode;
        #endregion
        #region Label On Chart
        private const string LabelOnChartKey = "chrtLabChrt";

        private bool _labelOnChart;
        #endregion
        #region Value On Chart
        private const string ValueOnChartKey = "chrtValChrt";

        private bool _valueOnChart;
        #endregion
        #endregion

        #region Chart Settings
        #region Theme
        /// <summary>
        /// Every setter in this region goes through BindableBase.SetProperty. That call assigns the
        /// field and raises PropertyChanged only when the new value differs from the current one.
        /// </summary>
        public ApperanceTheme Theme
        {
            get
            {
                return this._theme;
            }
            set
            {
                SetProperty(ref this._theme, value);
            }
        }
        #endregion
        #region ShowMarkers
        public bool ShowDataMarkers
        {
            get
            {
                return this._showDataMarkers;
            }
            set
            {
                SetProperty(ref this._showDataMarkers, value);
            }
        }
        #endregion
        #region ShowGridlines
        public bool ShowYAxisGridLines
        {
            get
            {
                return this._showYAxisGridLines;
            }
            set
            {
                SetProperty(ref this._showYAxisGridLines, value);
            }
        }
        public bool ShowXAxisGridLines
        {
            get
            {
                return this._showXAxisGridLines;
            }
            set
            {
                SetProperty(ref this._showXAxisGridLines, value);
            }
        }
        #endregion
        #region Cursor Width
        public int CursorWidth
        {
            get
            {
                return this._cursorWidth;
            }
            set
            {
                SetProperty(ref this._cursorWidth, value);
            }
        }
        #endregion
        #region Cursor Track
        public bool CursorTrack
        {
            get
            {
                return this._cursorTrack;
            }
            set
            {
                SetProperty(ref this._cursorTrack, value);
            }
        }
        #endregion
        #region Mouse Higlight
        /// <summary>
        /// The public name MouseHighlightSeries maps to the field _mouseHighlight and is stored
        /// under MouseHighlightKey.
        /// </summary>
        public bool MouseHighlightSeries
        {
            get
            {
                return this._mouseHighlight;
            }
            set
            {
                SetProperty(ref this._mouseHighlight, value);
            }
        }
        #endregion
        #region Wheel Zoom Mode
        public ZoomMode WheelZoomMode
        {
            get
            {
                return this._wheelZoomMode;
            }
            set
            {
                SetProperty(ref this._wheelZoomMode, value);
            }
        }
        #endregion
        #region Label On Chart
        public bool LabelOnChart
        {
            get
            {
                return this._labelOnChart;
            }
            set
            {
                SetProperty(ref this._labelOnChart, value);
            }
        }
        #endregion
        #region Value
        public bool ValueOnChart
        {
            get
            {
                return this._valueOnChart;
            }
            set
            {
                SetProperty(ref this._valueOnChart, value);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Copies every option straight into the backing fields, so construction raises no change
        /// notifications.
        /// </summary>
        public ChartSettings(IChartSettings initialSettings)
        {
            _theme = initialSettings.Theme;
            _showDataMarkers = initialSettings.ShowDataMarkers;
            _showYAxisGridLines = initialSettings.ShowYAxisGridLines;
            _showXAxisGridLines = initialSettings.ShowXAxisGridLines;
            _cursorWidth = initialSettings.CursorWidth;
            _cursorTrack = initialSettings.CursorTrack;
            _mouseHighlight = initialSettings.MouseHighlightSeries;
            _wheelZoomMode = initialSettings.WheelZoomMode;
            _labelOnChart = initialSettings.LabelOnChart;
            _valueOnChart = initialSettings.ValueOnChart;
        }

        /// <summary>
        /// Reads each option with a fallback for a missing key. Cursor width falls back to 3 and
        /// wheel zoom mode to the enum value cast from 1. The theme falls back to the value cast
        /// from 0, and every bool falls back to false.
        /// </summary>
        public ChartSettings(ISettings settings)
        {
            _theme = (ApperanceTheme)settings.Get<int>(AppThemeKey, default(int));
            _showDataMarkers = settings.Get<bool>(ShowMarkersKey, default(bool));
            _showYAxisGridLines = settings.Get<bool>(ShowYAxisGridLinesKey, default(bool));
            _showXAxisGridLines = settings.Get<bool>(ShowXAxisGridLinesKey, default(bool));
            // This is the only option whose fallback is not its type's default value.
            _cursorWidth = settings.Get<int>(CursorWidthKey, 3);
            _cursorTrack = settings.Get<bool>(CursorTrackKey, default(bool));
            _mouseHighlight = settings.Get<bool>(MouseHighlightKey, default(bool));
            _wheelZoomMode = (ZoomMode)settings.Get<int>(WheelZoomModeKey, 1);
            _labelOnChart = settings.Get<bool>(LabelOnChartKey, default(bool));
            _valueOnChart = settings.Get<bool>(ValueOnChartKey, default(bool));
        }

        /// <summary>
        /// Writes all ten options under the same keys the loading constructor reads. Because the
        /// enums go in as ints, a Save followed by a load restores the same values.
        /// </summary>
        public void Save(ISettings settings)
        {
            //Store new settings
            settings.Set(AppThemeKey, (int)_theme);
            settings.Set(ShowMarkersKey, _showDataMarkers);
            settings.Set(ShowYAxisGridLinesKey, _showYAxisGridLines);
            settings.Set(ShowXAxisGridLinesKey, _showXAxisGridLines);
            settings.Set(CursorWidthKey, _cursorWidth);
            settings.Set(CursorTrackKey, _cursorTrack);
            settings.Set(MouseHighlightKey, _mouseHighlight);
            settings.Set(WheelZoomModeKey, (int)_wheelZoomMode);
            settings.Set(LabelOnChartKey, _labelOnChart);
            settings.Set(ValueOnChartKey, _valueOnChart);
        }

        /// <summary>
        /// Assigns through the target's public setters rather than its fields. The target therefore
        /// raises PropertyChanged for each option that differs, and anything bound to it updates.
        /// </summary>
        public void CopyTo(ChartSettings copyTo)
        {
            copyTo.Theme = this._theme;
            copyTo.ShowDataMarkers = this._showDataMarkers;
            copyTo.ShowYAxisGridLines = this._showYAxisGridLines;
            copyTo.ShowXAxisGridLines = this._showXAxisGridLines;
            copyTo.CursorWidth = this._cursorWidth;
            copyTo.CursorTrack = this._cursorTrack;
            copyTo.MouseHighlightSeries = this._mouseHighlight;
            copyTo.WheelZoomMode = this._wheelZoomMode;
            copyTo.LabelOnChart = this._labelOnChart;
            copyTo.ValueOnChart = this._valueOnChart;
        }
    }
}
