/*
 * Plain record for a row of tblIndexedChannelPreferences, using the same mapped field names as the
 * display part of ChannelPreferences. Its values are auto-properties: they make no SetDbProperty
 * call and have no defaults fallback, and there are no units, format or axis fields.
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
    /// Handles database persistence for preferences of indexed channels 
    /// (those channels having data from an actual datalog session)
    /// </summary>
    public class IndexedPreference : BaseDbObject, IDbSingleTableObjectMapping
    {
        #region Constructor
        public IndexedPreference(){}
        #endregion

        #region Database persistence

        /// <summary>
        /// Same table string as ChannelPreferences.TableSource, held in a separate field, so
        /// changing one leaves the other unchanged.
        /// </summary>
        public static string TableSource = "tblIndexedChannelPreferences";

        public virtual string Table { get { return TableSource; } }
        
        #region not intended to be modified
        /// <summary>
        /// Collection, product, instance, channel and datalog index are marked insert-only; the
        /// parameterless constructor leaves them at their type defaults.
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

        [DbInsertOnlyField]
        [DbFieldName("channel_id")]
        public uint Id { get; set; }

        [DbInsertOnlyField]
        [DbFieldName("datalog_index")]
        public int Index { get; set; }
        #endregion

        /// <summary>
        /// Read and written as given; null stays null.
        /// </summary>
        [DbFieldName("label")]
        public string Label { get; set; }

        [DbFieldName("visible")]
        public bool? Visible { get; set; }

        [DbFieldName("color")]
        public Color? Color { get; set; }
        
        [DbFieldName("line_style")]
        public ChartLineStyle? LineStyle { get; set; }
        
        [DbFieldName("point_style")]
        public DataPointStyle? PointStyle { get; set; }
        
        [DbFieldName("line_weight")]
        public int? Weight { get; set; }
        
        [DbFieldName("line_smoothing")]
        public int? Smoothing { get; set; }
        #endregion
    }
}
