/*
 * Reads and writes per-channel chart preferences for one chart view collection, using the user
 * database passed in at construction. Each lookup reduces a product identifier to a numeric
 * product id and an instance uuid, which stays empty unless the identifier is uuid-based. It fills
 * these and CollectionId into a SQL template and deserializes the rows into
 * CommonChannelPreferences or ChannelPreferences. When nothing is stored, a defaults channel, if
 * one is given, is used to build a fresh preference object; when a row is found, the defaults are
 * attached to it instead. Save writes back only new or dirty objects, through SerializePreference.
 */
using Pritatia.Efi.Database;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pritatia.Efi.Datalog.Charts.Preferences
{
    internal class CollectionPreferenceService : ICollectionPreferences
    {
        /// <summary>
        /// Every query and serialization in this class goes through this database, which is set
        /// once in the constructor.
        /// </summary>
        PritatiaDatabase _userDb;
        public long CollectionId { get; internal set; }
        internal CollectionPreferenceService(Views.ChartViewCollection collection, PritatiaDatabase db)
        {
            _userDb = db;
            // A collection with no Id yields 0 here, so queries then match only rows stored under
            // collection 0.
            CollectionId = collection.Id.GetValueOrDefault();
        }

        /// <summary>
        /// Joins the channel's shared row in tblChannelPreferences with its per-datalog row in
        /// tblIndexedChannelPreferences for one datalog index. The left join keeps the shared
        /// columns even when no indexed row exists, leaving the line columns null. The requested
        /// index is echoed as datalog_index rather than taken from the joined row.
        /// </summary>
        private const string ChannelPreferenceQuery = "select tmptblAllProps.collection_id, tmptblAllProps.product_id, tmptblAllProps.product_inst_uid, tmptblAllProps.channel_id, @datalog_index as datalog_index, visible, line_style, line_weight, line_smoothing, point_style, label, color, axis_visible, axis_orientation, auto_scale, min, max, format, units from (select collection_id, product_id, product_inst_uid, channel_id, @datalog_index as datalog_index, axis_visible, axis_orientation, auto_scale, min, max, format, units from tblChannelPreferences where collection_id = @collection_id and product_id = @product_id and product_inst_uid = @product_inst_uid and channel_id = @channel_id) as tmptblAllProps left join (select collection_id, product_id, product_inst_uid, channel_id, datalog_index, visible, line_style, line_weight, line_smoothing, point_style, label, color from tblIndexedChannelPreferences where collection_id = @collection_id and product_id = @product_id and channel_id = @channel_id and product_inst_uid = @product_inst_uid and datalog_index = @datalog_index) as tmptblLine on (tmptblLine.collection_id = tmptblAllProps.collection_id AND tmptblLine.product_id = tmptblAllProps.product_id AND tmptblLine.product_inst_uid = tmptblAllProps.product_inst_uid AND tmptblLine.channel_id = tmptblAllProps.channel_id) order by tmptblLine.datalog_index;";

        /// <summary>
        /// Returns every indexed row of one channel, one per datalog index. The shared columns come
        /// back as NULL, so each row fills only the line settings of a ChannelPreferences.
        /// </summary>
        private const string ChannelPreferenceSetQuery = "select collection_id, product_id, product_inst_uid, channel_id, datalog_index, visible, line_style, line_weight, line_smoothing, point_style, label, color, NULL as axis_visible, NULL as axis_orientation, NULL as auto_scale, NULL as min, NULL as max, NULL as format, NULL as units from tblIndexedChannelPreferences where collection_id = @collection_id and product_id = @product_id and product_inst_uid = @product_inst_uid and channel_id = @channel_id;";

        /// <summary>
        /// Same join as ChannelPreferenceQuery, but over the whole collection and every index. Rows
        /// are ordered by channel and then datalog index, so the rows of one channel sit next to
        /// each other.
        /// </summary>
        private const string AllChannelPreferenceQuery = "select tmptblAllProps.collection_id, tmptblAllProps.product_id, tmptblAllProps.product_inst_uid, tmptblAllProps.channel_id, datalog_index, visible, line_style, line_weight, line_smoothing, point_style, label, color, axis_visible, axis_orientation, auto_scale, min, max, format, units from (select collection_id, product_id, product_inst_uid, channel_id, axis_visible, axis_orientation, auto_scale, min, max, format, units from tblChannelPreferences where collection_id = @collection_id) as tmptblAllProps left join (select collection_id, product_id, product_inst_uid, channel_id, datalog_index, visible, line_style, line_weight, line_smoothing, point_style, label, color from tblIndexedChannelPreferences where collection_id = @collection_id) as tmptblLine on (tmptblLine.collection_id = tmptblAllProps.collection_id AND tmptblLine.product_id = tmptblAllProps.product_id AND tmptblLine.product_inst_uid = tmptblAllProps.product_inst_uid AND tmptblLine.channel_id = tmptblAllProps.channel_id) order by tmptblAllProps.channel_id, datalog_index;";

        public CommonChannelPreferences GetCommonChannelPreferences(PritatiaProductIdentifier productIdentifier, uint channelId, IChartableChannel defaults = null)
        {
            // The product enum value becomes the product_id column, and the uuid stays Empty for
            // identifiers that are not uuid-based; together these key product_inst_uid lookups.
            uint _product_id = (UInt32)productIdentifier.Product;
            var _product_uuid = PritatiaUUID.Empty;
            if (productIdentifier.IsUUID)
            {
                _product_uuid = productIdentifier.Id;
            }
            // Looks up the single shared row keyed by collection, channel, product and product
            // instance; the uuid is rendered into the text by FormatSqlStatementString.
            var sql = $"select * from {CommonChannelPreferences.TableSource} where collection_id = {CollectionId} and channel_id = {channelId} and product_id = {_product_id} and product_inst_uid = {PritatiaDatabase.FormatSqlStatementString(_product_uuid)}";

            var prefs = _userDb.DeserializeFrom<CommonChannelPreferences>(sql);

            // With no stored row, a new object is built from the defaults if they are given;
            // without defaults the method returns null, so callers must handle a null result.
            if (prefs is null)
            {
                if (defaults is not null)
                {
                    prefs = new CommonChannelPreferences((int)CollectionId, productIdentifier, channelId, defaults);
                }
            }
            else
            {
                // A stored row keeps its loaded values and only gets the defaults attached.
                prefs._defaults = defaults;
            }
            return prefs;
        }

        //Scatter Plotting is the only user of this
        //This will overwrite column values with the preference set.
        public ChannelPreferences GetChannelPreferences(PritatiaProductIdentifier productIdentifier, uint channelId, int index, IChartableChannel defaults = null)
        {
            uint _product_id = (UInt32)productIdentifier.Product;
            var _product_uuid = PritatiaUUID.Empty;
            if (productIdentifier.IsUUID)
            {
                _product_uuid = productIdentifier.Id;
            }

            //select all columns, override with line's prefs. Any Null values will go to extended
            var sql = ChannelPreferenceQuery.Replace("@collection_id", CollectionId.ToString()).Replace("@product_id", _product_id.ToString()).Replace("@product_inst_uid", PritatiaDatabase.FormatSqlStatementString(_product_uuid)).Replace("@channel_id", channelId.ToString()).Replace("@datalog_index", index.ToString());
            // If the channel has no shared row, the join yields no rows even when an indexed row
            // exists, and the null branch below applies.
            var pref = _userDb.DeserializeFrom<ChannelPreferences>(sql);

            if (pref is null)
            {
                if (defaults is not null)
                {
                    pref = new ChannelPreferences(CollectionId, productIdentifier, channelId, index, defaults);
                }
            }
            else
            {
                pref._defaults = defaults;
            }
            return pref;
        }

        //Returns set of datalog prefs
        public ChannelPreferences[] GetChannelPreferencesSet(PritatiaProductIdentifier productIdentifier, uint channelId, IChartableChannel defaults = null)
        {
            uint _product_id = (UInt32)productIdentifier.Product;
            var _product_uuid = PritatiaUUID.Empty;
            if (productIdentifier.IsUUID)
            {
                _product_uuid = productIdentifier.Id;
            }

            // The array is indexed by datalog index, so slot i holds the preference for datalog i;
            // its length is fixed at MaxOpenDatalogs.
            var ret = new ChannelPreferences[ChannelPreferences.MaxOpenDatalogs];
            var query = ChannelPreferenceSetQuery.Replace("@collection_id", CollectionId.ToString()).Replace("@product_id", _product_id.ToString()).Replace("@product_inst_uid", PritatiaDatabase.FormatSqlStatementString(_product_uuid)).Replace("@channel_id", channelId.ToString());

            foreach (var item in _userDb.DeserializeAll<ChannelPreferences>(query))
            {
                // Rows whose index falls past the end of the array are logged and dropped instead
                // of stored.
                if (item.Index < ChannelPreferences.MaxOpenDatalogs)
                {
                    item._defaults = defaults;
                    ret[item.Index] = item;
                }
                else
                {
                    Datalog.Logger.Warning("chpref:Out of range:" + item);
                }
            }

            //fill remaining indexes from defaults
            if (defaults == null)
            {
                // Without defaults, datalogs with no stored row stay null in the returned array.
                return ret;
            }

            // Each empty slot gets a preference built from the defaults for that index, so every
            // slot is filled when defaults are given.
            for (int i = 0; i < ChannelPreferences.MaxOpenDatalogs; i++)
            {
                if (ret[i] == null)
                {
                    ret[i] = new ChannelPreferences(CollectionId, productIdentifier, channelId, i, defaults);
                }
            }

            return ret;
        }

        // A math channel's preferences are kept under its uuid as the product instance, channel 0.
        public ChannelPreferences GetMathChannelPreferences(PritatiaUUID mathChannel, int index = 0, IChartableChannel defaults = null)
        {
            return GetChannelPreferences(new PritatiaProductIdentifier(mathChannel), 0, index, defaults);
        }

        /// <summary>
        /// Math-channel overload of the set lookup, keyed the same way as
        /// GetMathChannelPreferences: the uuid as product instance, channel 0.
        /// </summary>
        public ChannelPreferences[] GetChannelPreferencesSet(PritatiaUUID mathChannel, IChartableChannel defaults = null)
        {
            return GetChannelPreferencesSet(new PritatiaProductIdentifier(mathChannel), 0, defaults);
        }

        /// <summary>
        /// Only objects that also map to a single table are written; any other preference object is
        /// skipped without notice.
        /// </summary>
        private void SerializePreference(IDbPreferenceObject dbPreferenceObject)
        {
            //Serialize the pre, we need to call the object's serialization
            if (dbPreferenceObject is IDbSingleTableObjectMapping sPref)
            {
                // SuppressDefaults is forced on while Serialize runs and put back afterwards, so
                // the caller's setting is the same once saving returns.
                var oldVal = dbPreferenceObject.SuppressDefaults;
                dbPreferenceObject.SuppressDefaults = true;
                _userDb.Serialize(sPref, true);
                dbPreferenceObject.SuppressDefaults = oldVal;
            }
        }
        public virtual void Save(CommonChannelPreferences common, ChannelPreferences indexedPreference = null)
        {
            // A null common preference makes Save do nothing, even if an indexed preference is
            // passed.
            if (common is null)
            {
                return;
            }
            // Common preferences are written when not yet stored or when changed; the indexed
            // preference is written only when it is dirty.
            if (!common.Exists || common.Dirty)
            {
                SerializePreference(common);


            }
            if (indexedPreference is not null && indexedPreference.Dirty)
            {
                SerializePreference(indexedPreference);

            }
        }

        public virtual void Clear(CommonChannelPreferences prefs)
        {
        }
        public virtual void Clear(ChannelPreferences prefs)
        {
        }

        //Joins both preference tables, may go away
        public ChannelPreferences[] All()
        {
            // Returns every row of this collection as ChannelPreferences, or an empty array
            // instead of null when the query gives nothing.
            var sql = AllChannelPreferenceQuery.Replace("@collection_id", CollectionId.ToString());
            var allPrefs = _userDb.DeserializeAll<ChannelPreferences>(sql);
            if (allPrefs == null)
            {
                allPrefs = new ChannelPreferences[0];
            }
            return allPrefs;
        }
    }
}
