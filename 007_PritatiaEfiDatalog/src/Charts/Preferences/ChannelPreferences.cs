/*
 * Holds the chart display preferences of one channel for one datalog index and maps them to
 * tblIndexedChannelPreferences. Label, visibility, color, line style, point style, weight and
 * smoothing live in backing fields written through SetDbProperty. Their getters fall back to the
 * _defaults channel whenever the stored value is null, unless SuppressDefaults is set. Units,
 * format, min, max and the axis settings are plain properties mapped read-only. The static helpers
 * copy preferences between any IChartableChannel instances, filling gaps from a second source and
 * then from fixed defaults; MakeDefaultColor derives a color from the channel id when none is set.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media;

using Pritatia.Efi.Database;
using Pritatia.Efi.Database.Objects;

using Pritatia.Efi.Datalog.Charts.Channels;

namespace Pritatia.Efi.Datalog.Charts.Preferences
{
    /// <summary>
    /// Base class of charting preferences
    /// </summary>
    public class ChannelPreferences : BaseDbObject, IChartableChannel, IDbSingleTableObjectMapping, IDbPreferenceObject
    {
        #region Public constants

        /// <summary>
        /// Maximum number of datalogs that can be superimposed on a chart at one time
        /// </summary>
        public static readonly int MaxOpenDatalogs = 5;

        #endregion

        #region Static members
        static Stopwatch _stopwatch = new Stopwatch();
        /// <summary>
        /// Table name returned by Table; it is a public static field rather than a constant, and
        /// IndexedPreference carries the same table name in its own field.
        /// </summary>
        public static string TableSource = "tblIndexedChannelPreferences";
        #endregion

        #region Fields
        /// <summary>
        /// Fallback source for the display getters; it is null when none was given, or when
        /// Defaults was set to a value that is not an IChartableChannel.
        /// </summary>
        internal IChartableChannel _defaults;
        #endregion

        #region Constructor
        /// <summary>
        /// Leaves every key field at its type default; only IsEnabled is set, as in the other
        /// constructor.
        /// </summary>
        public ChannelPreferences()
        {
            IsEnabled = true;
        }
        internal ChannelPreferences(long collectionId, PritatiaProductIdentifier productIdentifier, uint channelId, int index = 0, IChartableChannel defaults = null)
        {
            CollectionId = collectionId;
            Product = productIdentifier.Product;
            // Only a product identifier that is a UUID supplies the instance id; any other kind
            // stores PritatiaUUID.Empty.
            ProductInstanceId = productIdentifier.IsUUID ? productIdentifier.Id : PritatiaUUID.Empty;
            Id = channelId;
            Index = index;
            _defaults = defaults;
            IsEnabled = true;
        }
        #endregion

        #region Static methods

        /// <summary>
        /// Copy the display property values from one channel to another
        /// </summary>
        /// <param name="to">Target to receive properties from the source</param>
        /// <param name="from">Source of the properties</param>
        public static void MergePreferences(IChartableChannel to, IChartableChannel from)
        {
            // Passing null makes from act as both the preferred and the fallback source, so from
            // must not be null.
            MergePreferences(to, from, null);
        }

        /// <summary>
        /// Derives a repeatable color from the channel id, where the low two bits pick which id
        /// bytes feed red, green and blue. For 0x12345678 the low bits are 0, giving r 0x12, g 0x34
        /// and b 0x67 (bits 4 to 11); these sum to 173, so the color is kept.
        /// </summary>
        public static Color MakeDefaultColor(uint channelId)
        {
            int p = (int)channelId & 3;
            byte r, g, b;
            if (p == 0)
            {
                r = (byte)(channelId >> 24);
                g = (byte)((channelId & 0xff0000) >> 16);
                b = (byte)((channelId & 0xff0) >> 4);
            }
            else if (p == 1)
            {
                g = (byte)(channelId >> 24);
                b = (byte)((channelId & 0xff0000) >> 16);
                r = (byte)((channelId & 0xff0) >> 4);
            }
            else if (p == 2)
            {
                b = (byte)(channelId >> 24);
                r = (byte)((channelId & 0xff0000) >> 16);
                g = (byte)((channelId & 0xff0) >> 4);
            }
            else
            {
                // Only this case takes blue from bits 8 to 15; the other three cases take their
                // third component from bits 4 to 11.
                r = (byte)(channelId >> 24);
                g = (byte)((channelId & 0xff0000) >> 16);
                b = (byte)((channelId & 0xff00) >> 8);
            }
            // Ensure some modicum of visibility
            if ((r + g + b) < 96)
            {
                // A sum below 96 lifts one component to 0xff: red when p is 1, green when p is 2
                // and blue otherwise. Id 1 gives p 1 and all components 0, so it becomes pure red
                // (255, 0, 0).
                if (p == 1) { r = 0xff; }
                else if (p == 2) { g = 0xff; }
                else { b = 0xff; }
            }
            return System.Windows.Media.Color.FromRgb(r, g, b);
        }

        public static void MergePreferences(IChartableChannel to, IChartableChannel from, IChartableChannel preferences)
        {
            if (preferences == null) { preferences = from; }
            _stopwatch.Restart();
            // When the target is a ChannelPreferences, only the six display backing fields are
            // written, bypassing SetDbProperty, and the method returns early. Units, format, axis
            // values and point style are left as they were, and no defaults are filled in.
            var td = to as ChannelPreferences;
            if (td != null)
            {
                td._label = preferences.Label ?? from.Label;
                td._visible = preferences.Visible ?? from.Visible;
                td._color = preferences.Color ?? from.Color;
                td._lineStyle = preferences.LineStyle ?? from.LineStyle;
                td._weight = preferences.Weight ?? from.Weight;
                td._smoothing = preferences.Smoothing ?? from.Smoothing;
                return;
            }

            // Scalars
            to.Label = preferences.Label ?? from.Label;

            // common to base ChannelPreferences
            to.Units = preferences.Units ?? from.Units;
            to.Format = preferences.Format ?? from.Format;

            // Data presentation
            to.Visible = preferences.Visible ?? from.Visible;
            // For any other target, each property takes the preferred source's value, or from's
            // value when that is null; a value that is null in both stays null until the defaults
            // step.
            to.Color = preferences.Color ?? from.Color;
            to.LineStyle = preferences.LineStyle ?? from.LineStyle;
            to.Weight = preferences.Weight ?? from.Weight;
            to.Smoothing = preferences.Smoothing ?? from.Smoothing;

            // Axis properties
            to.Min = preferences.Min ?? from.Min;
            to.Max = preferences.Max ?? from.Max;
            to.AutoScale = preferences.AutoScale ?? from.AutoScale;
            to.AxisVisible = preferences.AxisVisible ?? from.AxisVisible;
            to.AxisOrientation = preferences.AxisOrientation ?? from.AxisOrientation;

            // Set defaults for empty preference values
            if (to.Color == null) { to.Color = MakeDefaultColor(to.Id); }
            // Only null values are replaced. Color comes from MakeDefaultColor of the target's own
            // Id, Visible becomes true, and AxisVisible and AutoScale become false; Min, Max,
            // units, format, line style, weight and smoothing may stay null.
            if (to.Visible == null) { to.Visible = true; }
            if (to.AxisVisible == null) { to.AxisVisible = false; }
            if (to.AutoScale == null) { to.AutoScale = false; }
        }

        /// <summary>
        /// Unlike MergePreferences, this copies every value as it is, nulls included, through the
        /// target's setters with no ChannelPreferences shortcut. A null in from therefore clears
        /// the target's value before the same null-only defaults are applied; PointStyle is not
        /// copied.
        /// </summary>
        public static void SetPreferences(IChartableChannel to, IChartableChannel from)
        {
            to.Label = from.Label;
            to.Visible = from.Visible;
            to.Color = from.Color;
            to.LineStyle = from.LineStyle;
            to.Weight = from.Weight;
            to.Smoothing = from.Smoothing;

            to.Units = from.Units;
            to.Format = from.Format;

            to.Min = from.Min;
            to.Max = from.Max;
            to.AutoScale = from.AutoScale;
            to.AxisVisible = from.AxisVisible;
            to.AxisOrientation = from.AxisOrientation;
            // Set defaults for empty preference values
            if (to.Color == null) { to.Color = MakeDefaultColor(to.Id); }
            if (to.Visible == null) { to.Visible = true; }
            if (to.AxisVisible == null) { to.AxisVisible = false; }
            if (to.AutoScale == null) { to.AutoScale = false; }
        }

        /// <summary>
        /// Copy the common-to-index preference properties from one channel to another
        /// </summary>
        /// <param name="to">The channel to receive the properties</param>
        /// <param name="primaryChannel">The channel to provide the properties</param>
        public static void MergeCommonPreferences(IChartableChannel to, IChartableChannel primaryChannel)
        {
            // Copies the seven axis and format values unconditionally, nulls included, and applies
            // no defaults; reading primaryChannel's getters may return its own fallback values.
            to.Units = primaryChannel.Units;
            to.Format = primaryChannel.Format;
            to.Min = primaryChannel.Min;
            to.Max = primaryChannel.Max;

            to.AutoScale = primaryChannel.AutoScale;
            to.AxisVisible = primaryChannel.AxisVisible;
            to.AxisOrientation = primaryChannel.AxisOrientation;
        }

        #endregion

        #region Public members

        const string CommonPropertyOnIndexedChannelSetExceptionMessage = "Common Channel Attribute:{0} ch:{1}";

        #endregion

        #region Database mapped properties

        #region not intended to be modified

        /// <summary>
        /// The five fields from here to Index are marked DbInsertOnlyField and are filled by the
        /// internal constructor from the collection, product identifier, channel id and datalog
        /// index.
        /// </summary>
        [DbInsertOnlyField]
        [DbFieldName("collection_id")]
        public long CollectionId { get; set; }

        [DbInsertOnlyField]
        [DbFieldName("product_id")]
        public Sdk.Products Product { get; set; }

        [DbInsertOnlyField]
        [DbFieldName("product_inst_uid")]
        public PritatiaUUID ProductInstanceId { get; set; }

        /// <summary>
        /// channel ID (as a database row ID number)
        /// </summary>
        [DbInsertOnlyField]
        [DbFieldName("channel_id")]
        public uint Id { get; set; }

        [DbInsertOnlyField]
        [DbFieldName("datalog_index")]
        public int Index { get; set; }

        #endregion

        [DbFieldName("label")]
        public string Label
        {
            // Returns the stored label, or the _defaults label when none is stored; with
            // SuppressDefaults set, it returns only the stored value. With _label null and a
            // defaults label of RPM the getter gives RPM, while the setter stores only what it is
            // given in _label. The six properties below follow the same pattern.
            get
            {
                if (_suppressDefaults) { return _label; }
                return _label ?? _defaults?.Label;
            }
            set { SetDbProperty(ref _label, value); }
        }
        string _label;

        [DbFieldName("visible")]
        public bool? Visible
        {
            get
            {
                if (_suppressDefaults) { return _visible; }
                return _visible ?? _defaults?.Visible;
            }
            set { SetDbProperty(ref _visible, value); }
        }
        bool? _visible;

        [DbFieldName("color")]
        public Color? Color
        {
            get
            {
                if (_suppressDefaults) { return _color; }
                return _color ?? _defaults?.Color;
            }
            set { SetDbProperty(ref _color, value); }
        }
        Color? _color;

        [DbFieldName("line_style")]
        public ChartLineStyle? LineStyle
        {
            get
            {
                if (_suppressDefaults) { return _lineStyle; }
                return _lineStyle ?? _defaults?.LineStyle;
            }
            set { SetDbProperty(ref _lineStyle, value); }
        }
        ChartLineStyle? _lineStyle;

        [DbFieldName("point_style")]
        public DataPointStyle? PointStyle
        {
            get
            {
                if (_suppressDefaults) { return _pointStyle; }
                return _pointStyle ?? _defaults?.PointStyle;
            }
            set { SetDbProperty(ref _pointStyle, value); }
        }
        DataPointStyle? _pointStyle;

        [DbFieldName("line_weight")]
        public int? Weight
        {
            get
            {
                if (_suppressDefaults) { return _weight; }
                return _weight ?? _defaults?.Weight;
            }
            set { SetDbProperty(ref _weight, value); }
        }
        int? _weight;

        [DbFieldName("line_smoothing")]
        public int? Smoothing
        {
            get
            {
                if (_suppressDefaults) { return _smoothing; }
                return _smoothing ?? _defaults?.Smoothing;
            }
            set { SetDbProperty(ref _smoothing, value); }
        }
        int? _smoothing;

        #endregion

        #region Imported from IChartableChannel

        /// <summary>
        /// Virtual and not database mapped; both constructors set it to true.
        /// </summary>
        public virtual bool IsEnabled { get; set; }

        public bool IsSelected { get; set; }

        public bool SuppressDefaults
        {
            // Toggling the flag switches the fallback getters between stored-only and inherited
            // values, so change notifications are raised for the flag and for the display
            // properties it affects; assigning the current value raises nothing.
            set
            {
                if (_suppressDefaults == value) return;
                _suppressDefaults = value;
                RaisePropertyChanged("SuppressDefaults");
                RaisePropertyChanged(nameof(Color));
                RaisePropertyChanged(nameof(Weight));
                RaisePropertyChanged(nameof(Smoothing));
                RaisePropertyChanged(nameof(Label));
                RaisePropertyChanged(nameof(LineStyle));

            }
            get { return _suppressDefaults; }
        }
        bool _suppressDefaults;

        /// <summary>
        /// Table that contains each record
        /// </summary>
        public virtual string Table { get { return TableSource; } }

        /// <summary>
        /// Minumum data value displayed
        /// </summary>
        [DbFieldName("min", readOnly: true)]
        public double? Min { get; set; }

        /// <summary>
        /// Maximum data value displayed
        /// </summary>
        [DbFieldName("max", readOnly: true)]
        public double? Max { get; set; }
        
        /// <summary>
        /// Measurement unit symbol
        /// </summary>
        [DbFieldName("units", readOnly: true)]
        public string Units { get; set; }
        
        /// <summary>
        /// How the channel should be formatted visually
        /// </summary>
        [DbFieldName("format", readOnly: true)]
        public string Format { get; set; }

        /// <summary>
        /// Whether the vertical axis should automatically adjust to the data range
        /// </summary>
        [DbFieldName("auto_scale", readOnly: true)]
        public bool? AutoScale { get; set; }

        /// <summary>
        /// Whether to show an vertical axis for the channel 
        /// </summary>
        [DbFieldName("axis_visible", readOnly: true)]
        public bool? AxisVisible { get; set; }

        /// <summary>
        /// Whether vertical axis will be on LHS (left) or RH (right)
        /// </summary>
        [DbFieldName("axis_orientation", readOnly: true)]
        public AxisOrientation? AxisOrientation { get; set; }

        /// <summary>
        /// Untyped access to _defaults; any value that is not an IChartableChannel, null included,
        /// clears the fallback.
        /// </summary>
        public object Defaults { get { return _defaults; } set { _defaults = value as IChartableChannel; } }

        #endregion

        #region Public Object methods

        /// <summary>
        /// Readable representation of an indexed channel preference
        /// </summary>
        public override string ToString()
        {
            // Shows the raw backing fields, so values inherited from _defaults do not appear.
            return string.Format("chpref[{0},{1},{2},{3}]{4} vis:{5} col:{6} w:{7} sm:{8}", CollectionId, Product, Id, Index, _label, _visible, _color, _weight, _smoothing);
        }

        #endregion
    }
}
