/*
 * Keeps a bounded, newest-first list of values per key in the user database, mirrored in memory.
 * Get loads or creates the header row in tblUserCollections, applies a requested limit and reads
 * the items from tblUserCollectionItems. It also stores the database reference that Clear, Remove,
 * Pop and Push write through, so a stack made only by a constructor has no reference for those
 * calls. Items and Keys are matched by index, with index 0 the newest. Each row's time-based
 * position orders the items.
 */
using Pritatia.Efi.Calibration;
using Pritatia.Efi.Sdk;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Pritatia.Efi.Database.User
{
    public class CircularStack : IDbSingleTableObjectMapping, IPritatiaAutoRowId
    {
        /// <summary>
        /// Used by the parameterless constructor, as the key constructor's default, and by Get when
        /// limit is -1.
        /// </summary>
        private const int DefaultMaxItems = 20;

        /// <summary>
        /// Assigned at the end of Get; every mutating method issues its SQL through it.
        /// </summary>
        protected PritatiaUserDb _serializingDb;
        /// <summary>
        /// Starts at 0 in each instance and is not read from the database; Push uses it to keep
        /// positions increasing.
        /// </summary>
        private long _lastPosition;

        #region Getters
        /// <summary>
        /// Values newest first. Get adds only non-empty strings read from the database, while Push
        /// inserts whatever object it is given.
        /// </summary>
        public List<object> Items { get; protected set; }
        #endregion

        #region Calculated Properties
        /// <summary>
        /// Row keys matched by index to Items; Remove and Pop delete the row by the key at the
        /// item's index.
        /// </summary>
        protected List<string> Keys { get; set; }

        /// <summary>
        /// A limit of -1 keeps the stored limit, or the default for a new stack. If any step
        /// throws, the message is logged and whatever stack was reached is returned: possibly null,
        /// and without a database reference because that is assigned last.
        /// </summary>
        public static CircularStack Get(PritatiaUserDb serializingDb, string key, int limit = -1)
        {
            CircularStack stack = null;
            try
            {
                //find the stack
                const string QueryStack = "select * from tblUserCollections where key = '{0}'";
                // Escape doubles single quotes so the key fits inside the quoted literal, for
                // example it's becomes it''s.
                stack = serializingDb.DeserializeFrom<CircularStack>(string.Format(QueryStack, Escape(key)));
                if (stack == null)
                {
                    //not found, create new stack
                    stack = new CircularStack(key, limit == -1 ? DefaultMaxItems : limit);
                    // A stack that is not found is created with the requested limit or the default
                    // and written before its items are read.
                    serializingDb.Serialize(stack, false);
                }
                //trim to the supplied limit if needed
                if (limit != -1)
                {
                    // Only shrinking deletes rows. With a stored limit of 20, a request of 5 keeps
                    // the 5 newest rows and sets max_items to 5, while a request of 30 deletes
                    // nothing and sets max_items to 30.
                    if (limit < stack.Limit)
                    {
                        // Keeps the new limit's worth of rows with the highest (newest) positions.
                        // The rows are trimmed before the items are loaded below, so the in-memory
                        // lists never hold the removed rows.
                        const string TrimDelete = "delete from tblUserCollectionItems where stack_id = {0} and position not in (select position from tblUserCollectionItems where stack_id = {0} order by position desc limit {1})";
                        serializingDb.Delete(string.Format(TrimDelete, stack.Id, limit));
                    }

                    if (limit != stack.Limit)
                    {
                        // A changed limit is written back to max_items.
                        const string UpdateLimit = "update tblUserCollections set max_items = {1} where id = {0}";
                        serializingDb.Update(string.Format(UpdateLimit, stack.Id, limit));
                    }
                    stack.Limit = limit;
                }

                //now fill the stack with items
                using (var cmd = serializingDb.Connection.CreateCommand())
                {
                    // Ordered by position descending, so index 0 of both lists holds the newest
                    // row.
                    const string QueryItems = "select value, tblUserCollectionItems.key from tblUserCollections join tblUserCollectionItems on tblUserCollections.id = tblUserCollectionItems.stack_id where tblUserCollectionItems.stack_id = {0} order by position desc;";
                    cmd.CommandText = string.Format(QueryItems, stack.Id);
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var value = reader["value"] as string;
                            // Rows with a null or empty value are skipped, and their keys are not
                            // added either.
                            if (!string.IsNullOrEmpty(value))
                            {
                                stack.Items.Add(value);
                                var k = reader["key"] as string;
                                if (!string.IsNullOrEmpty(k))
                                {
                                    stack.Keys.Add(k);
                                }
                            }
                        }
                    }
                }
                // Reached only when every step above succeeded.
                stack._serializingDb = serializingDb;
            }
            catch (Exception x)
            {
                serializingDb.Logger.Error("Get CircStack:" + x.Message);
            }
            return stack;
        }

        /// <summary>
        /// Empties both lists and deletes every item row of this stack; the header row and its
        /// limit stay.
        /// </summary>
        public void Clear()
        {
            Items.Clear();
            Keys.Clear();
            const string ClearStack = "delete from tblUserCollectionItems where stack_id = {0}";
            _serializingDb.Delete(string.Format(ClearStack, Id));
        }

        /// <summary>
        /// Finds the first item equal to value by Equals, deletes the row with the key at that
        /// index, then drops both list entries. An absent value changes nothing.
        /// </summary>
        public void Remove(object value)
        {
            var idx = Items.IndexOf(value);
            if (idx < 0)
                return;
            const string RemoveItem = "delete from tblUserCollectionItems where stack_id = {0} and key = '{1}'";
            _serializingDb.Delete(string.Format(RemoveItem, Id, Escape(Keys[idx])));
            Items.RemoveAt(idx);
            Keys.RemoveAt(idx);
        }
        #endregion

        #region Methods
        public int Depth
        {
            get { return Items.Count; }
        }

        /// <summary>
        /// Same as Pop(out key), with the key discarded.
        /// </summary>
        public object Pop()
        {
            return Pop(out _);
        }

        /// <summary>
        /// Removes the newest entry at index 0 from the lists, then deletes its row by key. It
        /// throws when there are no items and returns the value's ToString text.
        /// </summary>
        public object Pop(out string key)
        {
            if (Depth == 0)
                throw new Exception("Stack is empty");
            var item = Items[0].ToString();
            Items.RemoveAt(0);
            key = Keys[0];
            Keys.RemoveAt(0);
            const string RemoveItem = "delete from tblUserCollectionItems where stack_id = {0} and key = '{1}'";
            _serializingDb.Delete(string.Format(RemoveItem, Id, Escape(key)));
            return item;
        }

        /// <summary>
        /// There are three cases. An existing key is updated in place and moved to the front;
        /// otherwise a stack at its limit overwrites its oldest row; otherwise a new row is
        /// inserted. The lists change only when the database reports exactly one affected row.
        /// Example: if the last position was 1000 and Time.Now returns 1000, the push uses 1001.
        /// </summary>
        public void Push(object value, string key)
        {
            // Position is a time value. Moving it past the last position keeps ordering unique
            // for any number of pushes in the same tick.
            var now = Time.Now;
            //inc to make sure there is no _lastPosition conflict
            if (now <= _lastPosition)
                now = _lastPosition + 1;
            using (var cmd = _serializingDb.Connection.CreateCommand())
            {
                // The value is bound as @value and the key is escaped into the text. One matching
                // row means the key is already stored.
                const string UpdateItem = "update tblUserCollectionItems set position = {0}, value = @value where stack_id = {1} and key = '{2}'";
                cmd.CommandText = string.Format(UpdateItem, now, Id, Escape(key));
                cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@value", value));
                // Any in-memory entry with the same key is dropped first, so the key appears only
                // once after it is reinserted at the front.
                if (cmd.ExecuteNonQuery() == 1)
                {
                    //an item was updated, just move it to the front of the stack, its key is the same
                    for (int i = 0; i < Items.Count; i++)
                    {
                        if (Keys[i].Equals(key))
                        {
                            Items.RemoveAt(i);
                            Keys.RemoveAt(i);
                            break;
                        }
                    }
                    Items.Insert(0, value);
                    Keys.Insert(0, key);
                }
                else
                {
                    // When the stack is full, the bottom (oldest) row is reused in place: it gets
                    // the new position, value and key.
                    if (Items.Count == Limit)
                    {
                        //need to bump bottom to top
                        if (Items.Count > 0)
                        {
                            // Reached only when a full stack has items, so a limit of 0 stores
                            // nothing. Keys.Last() is the oldest key because index 0 is the
                            // newest.
                            var bottomKey = Keys.Last();
                            const string BumpBottom = "update tblUserCollectionItems set position = {0}, value = @value, key = @key where stack_id = {1} and key = '{2}'";
                            cmd.CommandText = string.Format(BumpBottom, now, Id, Escape(bottomKey));
                            // The command object is reused, so @value from the first update is
                            // still bound; @key supplies the new key that replaces the bottom
                            // row's.
                            cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@key", key));
                            if (cmd.ExecuteNonQuery() == 1)
                            {
                                Items.RemoveAt(Items.Count - 1);
                                Keys.RemoveAt(Keys.Count - 1);
                                Items.Insert(0, value);
                                Keys.Insert(0, key);
                            }
                        }
                    }
                    else
                    {
                        // @value is still bound from the update attempt on this command.
                        const string InsertItem = "insert into tblUserCollectionItems (stack_id, position, value, key) values ({0}, {1}, @value, '{2}')";
                        cmd.CommandText = string.Format(InsertItem, Id, now, Escape(key));
                        if (cmd.ExecuteNonQuery() == 1)
                        {
                            Items.Insert(0, value);
                            Keys.Insert(0, key);
                        }
                    }
                }
            }

            // Recorded even when no row changed, so the next push still gets a larger position.
            _lastPosition = now;
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Only the list capacity uses the default; Limit itself stays 0 until something assigns
        /// it.
        /// </summary>
        public CircularStack()
            : this(DefaultMaxItems)
        {

        }

        /// <summary>
        /// Sizes both lists but does not assign Limit or Key.
        /// </summary>
        public CircularStack(int limit)
        {
            Items = new List<object>(limit);
            Keys = new List<string>(limit);
        }

        /// <summary>
        /// This is the only constructor that sets Limit, which Push compares against to decide when
        /// to overwrite the oldest row.
        /// </summary>
        public CircularStack(string key, int limit = DefaultMaxItems)
            : this(limit)
        {
            Key = key;
            Limit = limit;
        }
        #endregion

        #region ORM
        /// <summary>
        /// Null on a stack made by a constructor until something assigns it; Get and the mutating
        /// methods format it into their SQL.
        /// </summary>
        [DbInsertOnlyField(true)]
        [DbFieldName("id")]
        public long? Id { get; set; }
        [DbFieldName("key")]
        public string Key { get; set; }
        [DbFieldName("max_items")]
        public int Limit { get; set; }
        #endregion

        #region IDbObject Support
        public string Table
        {
            get { return "tblUserCollections"; }
        }
        #endregion

        public override string ToString()
        {
            // For example, key recent with limit 3 and items a and b gives
            // "stk<recent>max:3(a,b,)".
            string str = $"stk<{Key}>max:{Limit}(";
            foreach (var o in Items)
            {
                str += o?.ToString() + ",";
            }
            str += ")";
            return str;
        }

        #region Statements
        /// <summary>
        /// Same text as the local ClearStack constant in Clear, which hides this one inside that
        /// method.
        /// </summary>
        internal const string ClearStack = @"delete from tblUserCollectionItems where stack_id = {0}";

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal; null stays null.
        /// </summary>
        private static string Escape(string value) => value?.Replace("'", "''");
        #endregion
    }
}
