/*
 * Holds the axis and formatting preferences of one channel that do not depend on a datalog index
 * and maps them to tblChannelPreferences. Auto scale, axis visibility and orientation, min, max,
 * format and units are stored through SetDbProperty. Each getter falls back to the _defaults
 * channel when its stored value is null, unless SuppressDefaults is set. The display members
 * required by IChartableChannel are inert: they return null and discard writes, and Index is
 * always 0.
 */
using System;
using System.Linq;
using System.Windows.Media;

using Pritatia.Efi.Database;
using Pritatia.Efi.Database.Objects;

using Pritatia.Efi.Datalog.Charts.Channels;

namespace Pritatia.Efi.Datalog.Charts.Preferences
{
    /// <summary>
    /// Handles DB persistence of charting preferences for a channel that is 
    /// independent of whether the source datalog is open or not
    /// </summary>
    public class CommonChannelPreferences : BaseDbObject, IChartableChannel, IDbSingleTableObjectMapping, IDbPreferenceObject
    {
        #region Fields

        /// <summary>
        /// Table name returned by Table; it is a public static field and differs from the indexed
        /// table used by ChannelPreferences.
        /// </summary>
        public static string TableSource = "tblChannelPreferences";
        /// <summary>
        /// Fallback for the getters below, set by the internal constructor or through Defaults.
        /// </summary>
        internal IChartableChannel _defaults;

        #endregion

        #region Constructor

        /// <summary>
        /// Gives the identity fields defined empty values; CollectionId is nullable and stays null
        /// until it is assigned.
        /// </summary>
        public CommonChannelPreferences()
        {
            Product = Sdk.Products.None;
            ProductInstanceId = PritatiaUUID.Empty;
        }

        /// <summary>
        /// Any value that is not an IChartableChannel, null included, clears the fallback.
        /// </summary>
        public object Defaults
        {
            get { return _defaults; }
            set { _defaults = value as IChartableChannel; }
        }

        internal CommonChannelPreferences(long collectionId, PritatiaProductIdentifier productIdentifier, uint id, IChartableChannel defaults)
            : this()
        {
            CollectionId = collectionId;
            Product = productIdentifier.Product;
            // Chaining to this() leaves ProductInstanceId at PritatiaUUID.Empty when the
            // identifier is not a UUID.
            if (productIdentifier.IsUUID) { ProductInstanceId = productIdentifier.Id; }
            Id = id;
            _defaults = defaults;
        }

        #endregion

        #region Static members

        /// <summary>
        /// Copy the common-to-index preference properties from one channel to another
        /// </summary>
        /// <param name="to">The channel to receive the properties</param>
        /// <param name="primaryChannel">The channel to provide the properties</param>
        public static void MergeCommonPreferences(IChartableChannel to, IChartableChannel primaryChannel)
        {
            // Same copy as ChannelPreferences.MergeCommonPreferences: all seven values, nulls
            // included, with no defaults applied. When to is a CommonChannelPreferences, each
            // write goes through its SetDbProperty setter.
            to.Units = primaryChannel.Units;
            to.Format = primaryChannel.Format;
            to.Min = primaryChannel.Min;
            to.Max = primaryChannel.Max;

            to.AutoScale = primaryChannel.AutoScale;
            to.AxisVisible = primaryChannel.AxisVisible;
            to.AxisOrientation = primaryChannel.AxisOrientation;
        }
        #endregion

        #region Database mapped properties

        #region not intended to be modified

        /// <summary>
        /// Nullable here, unlike the long CollectionId of ChannelPreferences.
        /// </summary>
        [DbInsertOnlyField]
        [DbFieldName("collection_id")]
        public long? CollectionId { get; set; }

        [DbInsertOnlyField]
        [DbFieldName("product_id")]
        public Sdk.Products Product { get; set; }

        [DbInsertOnlyField]
        [DbFieldName("product_inst_uid")]
        public PritatiaUUID ProductInstanceId { get; set; }

        [DbInsertOnlyField]
        [DbFieldName("channel_id")]
        public uint Id { get; set; }

        #endregion

        [DbFieldName("auto_scale")]
        public bool? AutoScale
        {
            // Returns the stored value first, then the _defaults value; with SuppressDefaults set,
            // only the stored value is returned. With _autoScale null and a defaults AutoScale of
            // true the getter gives true, though nothing is stored. The six properties below use
            // the same rule.
            get
            {
                if (_suppressDefaults) { return _autoScale; }
                return _autoScale ?? _defaults?.AutoScale;
            }
            set { SetDbProperty(ref _autoScale, value); }
        }
        bool? _autoScale;

        [DbFieldName("axis_visible")]
        public bool? AxisVisible
        {
            get
            {
                if (_suppressDefaults) return _axisVisible;
                return _axisVisible ?? _defaults?.AxisVisible;
            }
            set { SetDbProperty(ref _axisVisible, value); }
        }
        bool? _axisVisible;

        [DbFieldName("axis_orientation")]
        public AxisOrientation? AxisOrientation
        {
            get
            {
                if (_suppressDefaults) return _axisOrientation;
                return _axisOrientation ?? _defaults?.AxisOrientation;
            }
            set { SetDbProperty(ref _axisOrientation, value); }
        }
        AxisOrientation? _axisOrientation;

        [DbFieldName("min")]
        public double? Min
        {
            get
            {
                if (_suppressDefaults) return _min;
                return _min ?? _defaults?.Min;
            }
            set { SetDbProperty(ref _min, value); }
        }
        double? _min;

        [DbFieldName("max")]
        public double? Max
        {
            get
            {
                if (_suppressDefaults) return _max;
                return _max ?? _defaults?.Max;
            }
            set { SetDbProperty(ref _max, value); }
        }
        double? _max;

        [DbFieldName("format")]
        public string Format
        {
            get
            {
                if (_suppressDefaults) return _format;
                return _format ?? _defaults?.Format;
            }
            set { SetDbProperty(ref _format, value); }
        }
        string _format;

        [DbFieldName("units")]
        public string Units
        {
            get
            {
                if (_suppressDefaults) return _units;
                return _units ?? _defaults?.Units;
            }
            set { SetDbProperty(ref _units, value); }
        }
        string _units;

        public bool SuppressDefaults
        {
            get { return _suppressDefaults; }
            // Raises notifications for the flag and for all seven fallback properties, because
            // each of their getters changes its result when the flag flips; an unchanged value
            // raises nothing.
            set
            {
                if (_suppressDefaults == value) return;
                _suppressDefaults = value;
                RaisePropertyChanged("SuppressDefaults");
                RaisePropertyChanged(nameof(Min));
                RaisePropertyChanged(nameof(Max));
                RaisePropertyChanged(nameof(Format));
                RaisePropertyChanged(nameof(Units));
                RaisePropertyChanged(nameof(AxisOrientation));
                RaisePropertyChanged(nameof(AxisVisible));
                RaisePropertyChanged(nameof(AutoScale));
            }
        }
        bool _suppressDefaults;

        #endregion

        #region Imported from IChartableChannel

        /// <summary>
        /// Table that contains each record
        /// </summary>
        public virtual string Table { get { return TableSource; } }

        /// <summary>
        /// No datalog index is stored, so Index is fixed at 0.
        /// </summary>
        public int Index { get { return 0; } }

        /// <summary>
        /// The display members return null and drop writes. MergePreferences or SetPreferences
        /// aimed at this type therefore keep only units, format and axis values, and even the
        /// default color they assign is discarded.
        /// </summary>
        public string Label { get { return null; } set { } }

        public bool? Visible { get { return null; } set { } }

        public Color? Color { get { return null; } set { } }

        public ChartLineStyle? LineStyle { get { return null; } set { } }

        public DataPointStyle? PointStyle { get { return null; } set { } }

        public int? Weight { get { return null; } set { } }

        public int? Smoothing { get { return null; } set { } }

        public bool IsSelected { get; set; }

        #endregion

        #region Public Object methods

        public override string ToString()
        {
            // D and E show the base class Dirty and Exists flags as 1 or 0; min, max, format and
            // units are shown raw, without fallback.
            string f = "D:" + (Dirty ? "1" : "0") + " E:" + (Exists ? "1" : "0");
            return string.Format("comchpref[{0},{1},{2}({3},{4}){5} frm:{6} un:{7}", CollectionId, Product, Id, _min, _max, f, _format, _units);
        }

        #endregion
    }
}
