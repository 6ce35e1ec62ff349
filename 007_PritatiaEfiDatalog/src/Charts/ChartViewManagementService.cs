/*
 * Reads and writes chart view collections, their views and view channels, and their channel
 * preferences across two databases: the product database holds default collections and the user
 * database holds custom ones. Reads pick the database from the collection's IsDefault flag, and
 * queries are built by formatting table names and ids into SQL text. User copies are made by
 * copy-constructing an item and calling DuplicateForUser. Copy moves preference rows with one
 * insert-select batch, or row by row when the two collections live in different databases.
 */
using Pritatia.Efi.Database;
using Pritatia.Efi.Datalog.Charts.Preferences;
using Pritatia.Efi.Datalog.Charts.Views;
using Pritatia.Efi.Resources;
using Pritatia.Efi.Sdk;

using System.Collections.Generic;
using System.Linq;

namespace Pritatia.Efi.Datalog.Charts
{
    public class ChartViewManagementService : IViewManagementService, IPreferenceService
    {
        public const int MaximumGroupIndex = 3;

        private PritatiaDatabase _userDb;

        private PritatiaDatabase _productDb;

        /// <summary>
        /// Both templates take the source collection id as {0} and the target id as {1}, copying
        /// every row of the source collection under the target id within one database.
        /// </summary>
        private const string CopyCommonPrefsSql = @"insert into tblChannelPreferences(collection_id, product_id, channel_id, product_inst_uid, axis_visible, axis_orientation, auto_scale, min, max, format, units)
                                            select {1}, product_id, channel_id, product_inst_uid, axis_visible, axis_orientation, auto_scale, min, max, format, units from tblChannelPreferences where collection_id = {0}";

        private const string CopyIndexedPrefSql = @"insert into tblIndexedChannelPreferences (collection_id, product_id, channel_id, product_inst_uid, datalog_index, visible, line_style, line_weight, line_smoothing, point_style, label, color) 
                                            select {1}, product_id, channel_id, product_inst_uid, datalog_index, visible, line_style, line_weight, line_smoothing, point_style, label, color
                                            from tblIndexedChannelPreferences where collection_id = {0}";

        /// <summary>
        /// Both queries take a collection id as {0} and load every preference row of that
        /// collection.
        /// </summary>
        private const string AllCommonChannelsQuery = @"select * from tblChannelPreferences where collection_id = {0}";
        private const string AllIndexedChannelsQuery = @"select * from tblIndexedChannelPreferences where collection_id = {0}";

        public ChartViewManagementService(PritatiaDatabase userDb, PritatiaDatabase productDb)
        {
            _userDb = userDb;
            _productDb = productDb;
        }

        /// <summary>
        /// Each distinct product runs its own join through tblProductViewCollections, so a
        /// collection linked to two requested products appears twice. A null array gives an empty
        /// array.
        /// </summary>
        public T[] GetDefaultCollections<T>(Products[] productIdArray) where T : ChartViewCollection, IPritatiaPath
        {
            List<T> collections = new List<T>();
            if(productIdArray != null)
            {
                foreach(var product in productIdArray.Distinct())
                {
                    string query = $"select * from {ChartViewCollection.TableName} as a join tblProductViewCollections as b on a.id = b.collection_id and b.product_id = {(int)product} order by name";

                    foreach (var cvc in _productDb.DeserializeAll<T>(query))
                    {
                        collections.Add(cvc);
                    }
                }
            }
            return collections.ToArray();
        }

        /// <summary>
        /// dbFilterString is appended verbatim between the table name and the order clause, so it
        /// must be a whole SQL clause such as a where clause.
        /// </summary>
        public T[] GetUserCollections<T>(string dbFilterString = null) where T : ChartViewCollection, IPritatiaPath
        {
            string query = "select * from " + ChartViewCollection.TableName;
            if (!string.IsNullOrEmpty(dbFilterString))
                query += " " + dbFilterString;

            query += " order by Name";

            return _userDb.DeserializeAll<T>(query);
        }

        //Retrieve the views contained within a given collection
        public ChartView[] GetViews(ChartViewCollection collection)
        {
            return DbGetViews(collection);
        }

        /// <summary>
        /// Loads views ordered by list_order, then runs one more query per view to append its
        /// channels in list_order. Default collections read from the product database, all others
        /// from the user database.
        /// </summary>
        private ChartView[] DbGetViews(ChartViewCollection collection)
        {
            string query = string.Format("select * from {0} where collection_id={1} order by list_order",
                                         ChartView.TableName,
                                         collection.Id);

            var db = _userDb;

            if (collection.IsDefault)
            {
                db = _productDb;
            }

            var views = db.DeserializeAll<ChartView>(query);

            foreach (var view in views)
            {
                query = string.Format("select * from {0} where view_id={1} order by list_order", ChartViewChannel.TableName, view.Id);
                var viewChannels = db.DeserializeAll<ChartViewChannel>(query);

                foreach (var channel in viewChannels)
                {
                    view.Channels.Add(channel);
                }
            }

            return views;
        }

        /// <summary>
        /// A default collection gets a product-database service, which receives null if the product
        /// database is not a PritatiaProductDb. A user collection needs an Id, so an unsaved one,
        /// like a null collection, yields null.
        /// </summary>
        public ICollectionPreferences GetCollectionService(ChartViewCollection collection)
        {
            if (collection != null)
            {
                if (collection.IsDefault)
                {
                    return new ProductDbCollectionPreferenceService(collection, _productDb as PritatiaProductDb);
                }
                else if (collection.Id.HasValue)
                {
                    return new CollectionPreferenceService(collection, _userDb);
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieves product-defined collection.
        /// </summary>
        public ChartViewCollection GetDefaultCollection(long collectionID)
        {
            string query = string.Format("select * from {0} where id={1}", ChartViewCollection.TableName, collectionID);

            return _productDb.DeserializeFrom<ChartViewCollection>(query);
        }

        //Retrieves the specified user collection.
        public ChartViewCollection GetUserCollection(long collectionID)
        {
            string query = string.Format("select * from {0} where id={1}", ChartViewCollection.TableName, collectionID);

            return _userDb.DeserializeFrom<ChartViewCollection>(query);
        }

        /// <summary>
        /// Creates a new custom user collection.
        /// </summary>
        /// <param name="newCollection">User provided collection.</param>
        public void Save(ChartViewCollection newCollection)
        {
            _userDb.Serialize(newCollection, true);
        }

        //Saves the view and all its channels.
        public void Save(ChartView view)
        {
            // The view is serialized before its channels, and each channel then takes its ViewId
            // from the view's Id. Each Order is rewritten from list position, so channels at
            // positions 0, 1 and 2 get Order 0, 1 and 2 whatever they held before.
            if (view != null)
            {
                ChartView serialView = view;
                _userDb.Serialize(serialView, true);

                for (int i = 0; i < serialView.Channels.Count; i++)
                {
                    var channel = serialView.Channels[i];
                    channel.ViewId = serialView.Id;
                    channel.Order = i;
                    _userDb.Serialize(channel, true);
                }
            }
        }

        //Deletes the collection.
        public void Delete(ChartViewCollection collection)
        {
            (_userDb as PritatiaUserDb)?.Delete(collection);
        }

        /// <summary>
        /// Deletes only when the user db is a PritatiaUserDb; otherwise the call does nothing.
        /// </summary>
        public void Delete(ChartView view)
        {
            (_userDb as PritatiaUserDb)?.Delete(view);
        }

        /// <summary>
        /// Like the other deletes, this does nothing unless the user database is a PritatiaUserDb.
        /// </summary>
        public void Delete(ChartViewChannel ch)
        {
            (_userDb as PritatiaUserDb)?.Delete(ch);
        }

        /// <summary>
        /// Returns a user copy of col without writing it; Save must be called to store it.
        /// </summary>
        public ChartViewCollection NewFrom(ChartViewCollection col)
        {
            ChartViewCollection newCol = new ChartViewCollection(col);
            newCol.DuplicateForUser();
            return newCol;
        }

        /// <summary>
        /// Builds a user copy of each view and appends user copies of its channels in their
        /// original order; nothing is written to a database.
        /// </summary>
        public ChartView[] DuplicateViewsFrom(ChartView[] views)
        {
            ChartView[] newViews = new ChartView[views.Length];
            for (int i = 0; i < views.Length; i++)
            {
                newViews[i] = (new ChartView(views[i])).DuplicateForUser();

                for (int j = 0; j < views[i].Channels.Count; j++)
                {
                    newViews[i].Channels.Add(new ChartViewChannel(views[i].Channels[j]).DuplicateForUser());
                }
            }
            return newViews;
        }

        /// <summary>
        /// When both collections come from the same database, one batch of two insert-select
        /// statements runs on it. Otherwise each common and indexed preference row is read from the
        /// source database, made into a user copy, given the target's collection id and serialized
        /// into the target database. That path needs both Ids to have values.
        /// </summary>
        public ICollectionPreferences Copy(ChartViewCollection source, ChartViewCollection target, bool overwrite = true)
        {
            var sourceDb = source.IsDefault ? _productDb : _userDb;

            if (source.IsDefault == target.IsDefault)
            {
                string query = string.Join(";", new string[] { string.Format(CopyCommonPrefsSql, source.Id, target.Id),
                                                               string.Format(CopyIndexedPrefSql, source.Id, target.Id) } );

                using (var cmd = sourceDb.Connection.CreateCommand())
                {
                    cmd.CommandText = query;
                    cmd.ExecuteNonQuery();
                }
            }
            else
            {
                var targetDb = target.IsDefault ? _productDb : _userDb;
                var commonPrefs = sourceDb.DeserializeAll<CommonChannelPreferences>(string.Format(AllCommonChannelsQuery, source.Id.Value));
                foreach(var pref in commonPrefs)
                {
                    pref.DuplicateForUser();
                    pref.CollectionId = target.Id.Value;
                    targetDb.Serialize(pref, true);
                }
                var indexedPrefs = sourceDb.DeserializeAll<IndexedPreference>(string.Format(AllIndexedChannelsQuery, source.Id.Value));
                foreach(var pref in indexedPrefs)
                {
                    pref.DuplicateForUser();
                    pref.CollectionId = target.Id.Value;
                    targetDb.Serialize(pref, true);
                }
            }

            return null;
        }
    }
}
