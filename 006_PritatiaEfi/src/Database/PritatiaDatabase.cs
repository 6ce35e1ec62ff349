/*
 * Maps objects to SQL table rows by reflection over DbFieldName and DbInsertOnlyField attributes
 * on their public properties. Reads run a query on the shared connection and copy row values into
 * properties through a value converter. Writes build update and insert statements as literal SQL
 * text. Most reads hold the _monitor lock, open the connection when it is closed, and log errors;
 * some rethrow them and others swallow them and return partial or default results. Serialize tries
 * an update keyed on the InsertOnly properties, falls back to an insert when no row changed, and
 * copies the new row id into auto-id objects.
 */
using Pritatia.Efi.Logging;
using System.Data;
using System;
using System.Data.SQLite;
using static Pritatia.Efi.Database.PritatiaDatabase;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using Pritatia.Efi.Sdk;
using Pritatia.Efi.Resources;

namespace Pritatia.Efi.Database
{
    /// <summary>
    /// Base class for pritatia databases; this can be used standalone.
    /// </summary>
    public abstract class PritatiaDatabase : IDisposable, IDbSerialization
    {
        /// <summary>
        /// Shared by every instance method. It is replaced only through the Connection setter and
        /// is closed, disposed and set to null by Dispose.
        /// </summary>
        protected IDbConnection _connection;

        /// <summary>
        /// Seed for every WHERE clause built here. The builders compare the finished string with it
        /// to detect that no key column was appended. They trim the trailing " AND " by cutting
        /// four characters, which leaves one space before the next token.
        /// </summary>
        private const string WherePrefix = " where ";

        /// <summary>
        /// Makes Dispose idempotent, so the connection is closed and disposed at most once even
        /// when both Dispose() and the finalizer run.
        /// </summary>
        private bool _disposedValue;

        /// <summary>
        /// Shown by ToString() next to the version and connection state.
        /// </summary>
        internal abstract string Name { get; set; }
        /// <summary>
        /// Doubles every single quote and wraps the result in quotes, so ab'c becomes 'ab''c'.
        /// Casting a string argument to object, as the uuid lookup does, selects this overload
        /// instead of the string one.
        /// </summary>
        public static string FormatSqlStatementString(object dbValue) => $"\'{dbValue?.ToString()?.Replace("'", "''")}\'";
        public static string FormatSqlStatementString(string dbStringValue) => "\'" + dbStringValue?.Replace("'", "''") + "\'";
        /// <summary>
        /// Builds a debug description by appending a flag for each interface the object implements.
        /// For example, an existing, clean IDbObject gives "&lt;text&gt;|exists:T|dirty:F". Calling
        /// ToString() on a null argument throws on the first line.
        /// </summary>
        public static string ToString(object dbObject)
        {
            string str = dbObject.ToString();
            if (dbObject is IDbObject dbObj)
            {
                str += $"|exists:{(dbObj.Exists ? "T" : "F")}";
                str += $"|dirty:{(dbObj.Dirty ? "T" : "F")}";
            }

            if (dbObject is IPritatiaAutoRowId dbObj2)
            {
                str += $"|autoId:{dbObj2.Id}";
            }

            if (dbObject is IDbPreferenceObject)
            {
                str += $"|pref";
            }

            if (dbObject is IDbSingleTableObjectMapping)
            {
                str += $"|obj2tbl";
            }

            return str;
        }

        /// <summary>
        /// Passed into the static mapping helper by the instance read methods. Every error path of
        /// the instance methods writes to it.
        /// </summary>
        internal IPritatiaLogger Logger { get; }
        /// <summary>
        /// Starts false. When true, instance reads ignore failing columns instead of throwing, and
        /// loaded IPritatiaDbOrigin objects get IsDefault set.
        /// </summary>
        internal bool IsDefaultReadOnlyDb { get; set; }
        /// <summary>
        /// Used for every conversion in both directions by the instance reads and the SQL builders.
        /// The one- and two-argument constructors can leave it null.
        /// </summary>
        internal virtual IPritatiaDbValueConverter Converter { get; }

        /// <summary>
        /// Passes no converter and no permission service, so the default permission service is
        /// used.
        /// </summary>
        public PritatiaDatabase(IPritatiaLogger logger) : this(logger, null, null) { }
        public PritatiaDatabase(IPritatiaLogger logger, IPritatiaDbValueConverter converter) : this(logger, converter, null) { }

        /// <summary>
        /// Held by the instance reads, by GetScalar and ToString(query), and by the insert step of
        /// Serialize, and handed out through GetLock. The update step of Serialize,
        /// SerializeProperty and ExecuteNonQuery do not take it themselves.
        /// </summary>
        protected object _monitor = new object();


        /// <summary>
        /// A null permission service is replaced with a DefaultPermissionService, so
        /// PermissionService is never null after construction.
        /// </summary>
        public PritatiaDatabase(IPritatiaLogger logger, IPritatiaDbValueConverter converter, IPermissionService permissionService)
        {
            Logger = logger;
            Converter = converter;
            PermissionService = permissionService;
            if (PermissionService == null)
            {
                PermissionService = new DefaultPermissionService();
            }

            IsDefaultReadOnlyDb = false;
        }
        /// <summary>
        /// Asked through TestEditable by Serialize and SerializeProperty before any SQL is built.
        /// </summary>
        IPermissionService PermissionService { get; }
        /// <summary>
        /// Refreshed from the connection's user version each time a different connection is
        /// assigned and is open.
        /// </summary>
        public int Version { get; internal set; }

        public IDbConnection Connection
        {
            get
            {
                return _connection;
            }

            // Assigning the same instance does nothing. A different one closes and disposes the
            // old connection first, then opens the new one and reads its version, so later calls
            // find it open.
            internal set
            {
                if (_connection != value)
                {
                    if (_connection != null)
                    {
                        _connection.Close();
                        _connection?.Dispose();
                    }

                    _connection = value;
                    if (_connection.State != ConnectionState.Open)
                    {
                        _connection.Open();
                    }

                    // Version is read only once the connection reports Open.
                    if (_connection.State == ConnectionState.Open)
                    {
                        Version = PritatiaDbHelper.GetUserVersion(_connection);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the id into every property that carries DbInsertOnlyField, whether or not its
        /// InsertOnly flag is set. PropertyInfo.SetValue throws when a property's type cannot take
        /// a boxed long.
        /// </summary>
        void AssignId<TObj>(TObj instance, long id)
        {
            foreach (PropertyInfo pInfo in typeof(TObj).GetProperties())
            {
                DbInsertOnlyField[] dbInserts = (DbInsertOnlyField[])pInfo.GetCustomAttributes(typeof(DbInsertOnlyField), true);
                if (dbInserts != null && dbInserts.Length > 0)
                {
                    pInfo.SetValue(instance, id);
                }
            }
        }

        /// <summary>
        /// Core row-to-object copy. Each property with a DbFieldName reads the column named by its
        /// QueryAlias, the converter turns the value into the property's type, and the property is
        /// set. A failing column is rethrown only when isReadonly is false and the field is not a
        /// relation. Otherwise the error is dropped without logging and the property keeps its
        /// constructed value. Afterwards the object is marked as existing and clean.
        /// </summary>
        static void SetObjectFrom<TObj>(IDataReader currReader, TObj instance, IPritatiaDbValueConverter converter, IPritatiaLogger logger, bool isReadonly)
        {
            logger = DebugLogger.SafeLogger(logger);
            Type objType = typeof(TObj);
            foreach (PropertyInfo pInfo in objType.GetProperties())
            {
                DbFieldName[] dbNames = (DbFieldName[])pInfo.GetCustomAttributes(typeof(DbFieldName), true);
                if (dbNames != null && dbNames.Length > 0)
                {
                    try
                    {
                        object dbValue = null;
                        if (dbNames[0].Relation)
                        {
                            // Relation columns are looked up by ordinal. A -1 result leaves
                            // dbValue null, so the converter receives null for that property.
                            var ordinal = currReader.GetOrdinal(dbNames[0].QueryAlias);
                            if (ordinal != -1)
                            {
                                dbValue = currReader.GetValue(ordinal);
                            }
                        }
                        else
                        {
                            // The name indexer of IDataRecord raises IndexOutOfRangeException for
                            // an unknown column. The catch reports that case as "column not in
                            // result set."
                            dbValue = currReader[dbNames[0].QueryAlias];
                        }

                        object pritatiaType = converter.ToPritatiaType(pInfo.PropertyType, dbValue);
                        pInfo.SetValue(instance, pritatiaType);
                    }
                    catch (Exception ex)
                    {
                        // Names the object type, the column name, the property and the column's
                        // ReadOnly flag, so a failure can be traced to one attribute.
                        var errMessage = $"ObjFr:[{objType}].{dbNames[0].Name}->{pInfo.Name}:[{dbNames[0].ReadOnly}]";
                        if (ex is IndexOutOfRangeException)
                        {
                            errMessage += " column not in result set.";
                        }
                        else
                        {
                            errMessage += " " + ex.Message;
                        }

                        // Only writable reads of plain columns abort the mapping. Relation columns
                        // and read-only reads may be missing from the result set without failing.
                        if (!isReadonly && !dbNames[0].Relation)
                        {
                            logger.Error(errMessage);
                            throw;
                        }
                    }
                }
            }

            // Marks the object as persisted and unchanged, the same state PostSerialize sets after
            // a successful save.
            if (instance is IDbObject dbObject)
            {
                dbObject.Exists = true;
                dbObject.Dirty = false;
            }

            // Records whether the object was read in read-only mode. The static DeserializeAll
            // always passes true here.
            if (instance is IPritatiaDbOrigin dbOrigin)
            {
                dbOrigin.IsDefault = isReadonly;
            }
        }
        /// <summary>
        /// Fills the given instance from the query's first row. When no row comes back the instance
        /// is left untouched, and errors are only logged.
        /// </summary>
        public void SetObjectFrom<TObj>(string query, TObj instance)
        {
            DeserializeInstance(query, instance);
        }
        /// <summary>
        /// Uses this database's converter, logger and read-only flag.
        /// </summary>
        public void SetObjectFrom<TObj>(IDataReader currReader, TObj instance)
        {
            SetObjectFrom(currReader, instance, Converter, Logger, IsDefaultReadOnlyDb);
        }
        /// <summary>
        /// Requires TObj to have a public parameterless constructor, because
        /// Activator.CreateInstance&lt;TObj&gt; builds the instance.
        /// </summary>
        public static TObj ObjectFrom<TObj>(IDataReader currReader, IPritatiaDbValueConverter converter, IPritatiaLogger logger, bool isReadOnly)
        {
            TObj instance = Activator.CreateInstance<TObj>();
            SetObjectFrom(currReader, instance, converter, logger, isReadOnly);
            return instance;
        }
        public TObj ObjectFrom<TObj>(IDataReader currReader)
        {
            return ObjectFrom<TObj>(currReader, Converter, Logger, IsDefaultReadOnlyDb);
        }
        /// <summary>
        /// Looks up by the key column chosen in GetKeyColumn, with "id" as fallback. For example,
        /// table chan with key column cid and id 5 gives "select * from chan where cid = 5;". The
        /// result is default when no row is found or the query fails.
        /// </summary>
        public TObj Deserialize<TObj>(long id) where TObj : IDbSingleTableObjectMapping
        {
            TObj instance = Activator.CreateInstance<TObj>();
            var querystring = $"select * from {instance.Table} where {GetKeyColumn(instance, "id")} = {id};";
            return DeserializeInstance(querystring, instance);
        }
        /// <summary>
        /// Attempt to find an object by its primary key; this will only work if the underlying object has a field with an "InsertOnly" tag
        /// </summary>
        /// <typeparam name="TObj">The schema object you wish to read</typeparam>
        /// <param name="paramId">The primary key id</param>
        /// <returns></returns>
        public TObj Deserialize<TObj>(Efi.Sdk.Parameters paramId) where TObj : IDbSingleTableObjectMapping
        {
            // The enum-like id is cast to long and follows the same path as the long overload.
            return Deserialize<TObj>((long)paramId);
        }
        public TObj Deserialize<TObj>(Efi.Sdk.Channels channelId) where TObj : IDbSingleTableObjectMapping
        {
            // Converted to long like the other numeric overloads.
            return Deserialize<TObj>((long)channelId);
        }
        /// <summary>
        /// Attempt to find an object by its primary key; this will only work if the underlying object has a field with an "InsertOnly" tag
        /// </summary>
        /// <typeparam name="TObj">The schema object you wish to read</typeparam>
        /// <param name="id">The primary key id</param>
        /// <returns></returns>
        public TObj Deserialize<TObj>(int id) where TObj : IDbSingleTableObjectMapping
        {
            // Widened to long; the query text is the same as for the long overload.
            return Deserialize<TObj>((long)id);
        }
        public TObj Deserialize<TObj>(uint id) where TObj : IDbSingleTableObjectMapping
        {
            // Every uint value fits in long, so no value is lost in the cast.
            return Deserialize<TObj>((long)id);
        }
        /// <summary>
        /// Always matches a column literally named uuid, whatever key attribute the type declares.
        /// The id's ToString() text is quoted as a string literal.
        /// </summary>
        public TObj Deserialize<TObj>(PritatiaUUID id) where TObj : IDbSingleTableObjectMapping
        {
            TObj instance = Activator.CreateInstance<TObj>();
            var querystring = $"select * from {instance.Table} where uuid = {FormatSqlStatementString((object)id)};";
            return DeserializeInstance(querystring, instance);
        }

        /// <summary>
        /// Returns the column Name of the first property, in reflection order, that has
        /// DbInsertOnlyField with InsertOnly set and also a DbFieldName. Types with several such
        /// keys therefore look up by only one of them.
        /// </summary>
        private string GetKeyColumn(IDbSingleTableObjectMapping obj, string defaultKeyColumn = "id")
        {
            foreach (PropertyInfo pInfo in obj.GetType().GetProperties())
            {
                DbInsertOnlyField[] dbInsertKeys = (DbInsertOnlyField[])pInfo.GetCustomAttributes(typeof(DbInsertOnlyField), true);
                if (dbInsertKeys != null && dbInsertKeys.Length > 0)
                {
                    if (dbInsertKeys[0].InsertOnly)
                    {
                        DbFieldName[] dbNames = (DbFieldName[])pInfo.GetCustomAttributes(typeof(DbFieldName), true);
                        if (dbNames != null && dbNames.Length > 0)
                        {
                            return dbNames[0].Name;
                        }
                    }
                }
            }

            return defaultKeyColumn;
        }

        /// <summary>
        /// Rejects null, empty and any text containing a space. For example, "select * from t" is
        /// refused, while "abc-1" is accepted.
        /// </summary>
        bool IsValidStringId(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            if (id.Contains(' '))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Attempt to find an object by its primary key; this will only work if the underlying object has a field with an "InsertOnly" tag
        /// </summary>
        /// <typeparam name="TObj">The schema object you wish to read</typeparam>
        /// <param name="id">The primary key id</param>
        /// <returns></returns>
        public TObj Deserialize<TObj>(string id) where TObj : IDbSingleTableObjectMapping
        {
            // A refused id logs a warning and returns default, which is null for class types,
            // without touching the database.
            if (!IsValidStringId(id))
            {
                Logger.Warning($"Invalid id:[{id}], is this a query? Try DeserializeFrom");
                return default(TObj);
            }
            TObj instance = Activator.CreateInstance<TObj>();
            // The id is quoted with doubled single quotes, so ab'c is sent as 'ab''c'.
            var querystring = $"select * from {instance.Table} where {GetKeyColumn(instance, "id")} = {FormatSqlStatementString(id)};";
            return DeserializeInstance(querystring, instance);
        }
        /// <summary>
        /// Runs any caller-written query and maps only its first row. Extra rows are ignored.
        /// </summary>
        public TObj DeserializeFrom<TObj>(string query) where TObj : IDbSingleTableObjectMapping
        {
            TObj instance = Activator.CreateInstance<TObj>();
            return DeserializeInstance(query, instance);
        }

        /// <summary>
        /// Shared single-row reader. It executes under _monitor, opens the connection if needed,
        /// and maps the first row with the instance settings. Every exception is logged and
        /// swallowed, including those rethrown by the mapping. It returns the passed instance only
        /// when a row was read and mapped, and default otherwise.
        /// </summary>
        TObj DeserializeInstance<TObj>(string queryString, TObj instance)
        {
            TObj returnObj = default(TObj);
            // The command is created before the lock is taken; only execution and reading run
            // inside it.
            using (IDbCommand cmd = _connection.CreateCommand())
            {
                cmd.CommandText = queryString;

                Monitor.Enter(_monitor);
                try
                {
                    VerifyOpen();
                    using (IDataReader currReader = cmd.ExecuteReader())
                    {
                        if (currReader.Read())
                        {
                            SetObjectFrom(currReader, instance);
                            returnObj = instance;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("De:" + GetType().Name + ":" + ex.Message);
                }
                finally
                {
                    Monitor.Exit(_monitor);
                }
            }

            return returnObj;
        }
        /// <summary>
        /// <para>Run an arbitrary query that returns a flat list of values from the first column. (e.g. a mono popular 1-column table)</para>
        /// Use the prefix and suffix for an initial add or appending to the whole list.
        /// <para>E.g. ToString("something;", ',', prefix: "Enums:")==>  Enums:a,b</para>
        /// <para>E.g. ToString("something;", ',', suffix: "EndOfList;")==>  a,b,EndOfList;</para>
        /// </summary>
        /// <param name="query"></param>
        /// <param name="delimeter"></param>
        /// <returns></returns>
        public string ToString(string query, char delimeter = ',', string prefix = null, string suffix = null)
        {
            Exception ex = null;
            var sb = new StringBuilder(prefix);
            using (IDbCommand cmd = _connection.CreateCommand())
            {
                cmd.CommandText = query;

                Monitor.Enter(_monitor);
                try
                {
                    VerifyOpen();
                    bool found = false;
                    using (IDataReader currReader = cmd.ExecuteReader())
                    {
                        while (currReader.Read())
                        {
                            found = true;
                            sb.Append($"{currReader[0]}{delimeter}");
                        }
                    }

                    if (found)
                    {
                        // Drops the single delimiter appended after the last value. It runs only
                        // when at least one row was read, so a prefix is never cut.
                        sb.Remove(sb.Length - 1, 1);
                    }
                    sb.Append(suffix);
                }
                catch (Exception tex)
                {
                    Logger.Error("ToString:" + query + ":" + tex.Message);
                    ex = tex;
                }
                finally
                {
                    Monitor.Exit(_monitor);
                }
            }

            if (ex != null)
            {
                throw ex;
            }

            return sb.ToString();
        }
        /// <summary>
        /// Converts the first column of the first row to T. If the converted value is not a T, for
        /// example null when no row came back, defaultValue is returned. Errors are logged and
        /// rethrown after the lock is released.
        /// </summary>
        public T GetScalar<T>(string queryString, T defaultValue = default)
        {
            T id = defaultValue;
            Exception ex2 = null;
            using (IDbCommand cmd = _connection.CreateCommand())
            {
                cmd.CommandText = queryString;

                Monitor.Enter(_monitor);
                try
                {
                    VerifyOpen();
                    object pritatiaVal = Converter.ToPritatiaType(typeof(T), cmd.ExecuteScalar());
                    // A type pattern never matches null, so a null conversion result keeps the
                    // default.
                    if (pritatiaVal is T TVal)
                    {
                        id = TVal;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("RecCnt:" + queryString + ":" + ex.Message);
                    ex2 = ex;
                }
                finally
                {
                    Monitor.Exit(_monitor);
                }
            }

            if (ex2 != null)
            {
                throw ex2;
            }

            return id;
        }
        /// <summary>
        /// Uses -1 as the default, so a query that yields no value returns -1 rather than 0.
        /// </summary>
        public long GetScalar(string queryString)
        {
            return GetScalar(queryString, -1L);
        }
        /// <summary>
        /// Returns defaultString when the query yields nothing convertible to string.
        /// </summary>
        public string GetString(string queryString, string defaultString = null)
        {
            return GetScalar(queryString, defaultString);
        }

        /// <summary>
        /// Same as GetScalar; the query itself must produce the count, for example "select count(*)
        /// ...".
        /// </summary>
        public long RecordCount(string queryString)
        {
            return GetScalar(queryString);
        }
        /// <summary>
        /// Counts all rows of the mapped table. It gives -1 only if the result does not convert to
        /// long.
        /// </summary>
        public long RecordCount(IDbSingleTableObjectMapping singleTblMapping)
        {
            return GetScalar("select count(*) from " + singleTblMapping.Table);
        }
        /// <summary>
        /// "CAUTION" this will map all returned objects to yer obj, make sure your querystring is scoped to the TObj
        /// </summary>
        public TObj[] DeserializeAll<TObj>() where TObj : IDbSingleTableObjectMapping
        {
            TObj instance = Activator.CreateInstance<TObj>();
            return DeserializeAll<TObj>(@"select * from " + instance.Table + ";");
        }

        /// <summary>
        /// Reads the first column of each row under _monitor and opens the connection first when it
        /// is closed. Errors are logged with the SQL and swallowed.
        /// </summary>
        public IEnumerable<PritatiaUUID> DeserializeIds(string queryString)
        {
            var ids = new List<PritatiaUUID>();
            using (IDbCommand cmd = _connection.CreateCommand())
            {
                cmd.CommandText = queryString;
                Monitor.Enter(_monitor);
                try
                {
                    VerifyOpen();
                    using (IDataReader currReader = cmd.ExecuteReader())
                    {
                        while (currReader.Read())
                        {
                            // Values that do not convert to a PritatiaUUID are skipped. On error
                            // the ids collected so far are returned.
                            var pritatiaVal = Converter.ToPritatiaType(typeof(PritatiaUUID), currReader[0]);
                            if (pritatiaVal is PritatiaUUID id)
                            {
                                ids.Add(id);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"DeIds:{GetType().Name}:{ex.Message} sql:[{queryString}]");
                }
                finally
                {
                    Monitor.Exit(_monitor);
                }
            }

            return ids;
        }

        /// <summary>
        /// Static variant for connections not owned by an instance. Logging happens only when a
        /// logger is given.
        /// </summary>
        static void VerifyOpen(IDbConnection connection, IPritatiaLogger logger)
        {
            if (connection.State != ConnectionState.Open)
            {
                if (logger != null)
                {
                    logger.Info("Conn!Open");
                }
                connection.Open();
            }
        }
        /// <summary>
        /// Must be called while _monitor is held, as every caller here does, so that opening does
        /// not race with another locked read.
        /// </summary>
        void VerifyOpen()
        {
            if (_connection.State != ConnectionState.Open)
            {
                Logger.Info("Conn!Open" + GetType().Name);
                _connection.Open();
            }
        }

        /// <summary>
        /// Usually used for the system info to whom you dont want to create an object
        /// </summary>
        public static IEnumerable<TObj> DeserializeAll<TObj>(string queryString, IDbConnection connection, IPritatiaLogger logger = null) where TObj : IDbSingleTableObjectMapping
        {
            List<TObj> objs = new List<TObj>();
            IPritatiaDbValueConverter converter = new SQLiteConverter();

            using (IDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = queryString;

                try
                {
                    VerifyOpen(connection, logger);
                    using (IDataReader currReader = cmd.ExecuteReader())
                    {
                        while (currReader.Read())
                        {
                            // Passes a null logger to the mapping; errors from read-only mapping
                            // are not logged.
                            objs.Add(ObjectFrom<TObj>(currReader, converter, null, true));
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (logger != null)
                    {
                        logger.Error($"StaticDeAll:{typeof(TObj)}:{ex.Message}");
                    }
                }
            }

            return objs;
        }
        /// <summary>
        /// Wraps the same monitor the instance reads and inserts use, so a caller can group several
        /// operations with them.
        /// </summary>
        public DbLock GetLock()
        {
            return new DbLock(_monitor);
        }
        /// <summary>
        /// Maps every row under _monitor using the instance converter and read-only flag. On error
        /// the exception is logged with the SQL, and the rows mapped before it are returned.
        /// </summary>
        public TObj[] DeserializeAll<TObj>(string queryString) where TObj : IDbSingleTableObjectMapping
        {
            var objects = new List<TObj>();

            using (IDbCommand cmd = _connection.CreateCommand())
            {
                cmd.CommandText = queryString;

                Monitor.Enter(_monitor);
                try
                {
                    VerifyOpen();
                    using (IDataReader currReader = cmd.ExecuteReader())
                    {
                        while (currReader.Read())
                        {
                            objects.Add(ObjectFrom<TObj>(currReader));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"DeAll:{GetType().Name}:{typeof(TObj)}:{ex.Message} sql:[{queryString}]");
                }
                finally
                {
                    Monitor.Exit(_monitor);
                }
            }

            return objects.ToArray();
        }

        /// <summary>
        /// Counts only objects whose Serialize call returned. Because Serialize throws on a failed
        /// save, an error stops the loop and no count is returned.
        /// </summary>
        public int SerializeAll(IEnumerable<IDbSingleTableObjectMapping> objs, bool tryUpdate = true)
        {
            var serialized = 0;
            foreach (var obj in objs)
            {
                Serialize(obj, tryUpdate);
                ++serialized;
            }
            return serialized;
        }

        /// <summary>
        /// Stamps Modified with the current time on path objects. For preference objects it saves
        /// the current SuppressDefaults value in the out parameter and forces it to true while SQL
        /// is built; PostSerialize restores it.
        /// </summary>
        void PreSerialize(IDbSingleTableObjectMapping obj, out IPritatiaPath pritatiaPathObject, out bool suppressDefaults)
        {
            pritatiaPathObject = obj as IPritatiaPath;
            if (pritatiaPathObject != null)
            {
                pritatiaPathObject.Modified = Time.Now;
            }

            suppressDefaults = false;
            if (obj is IDbPreferenceObject pref)
            {
                suppressDefaults = pref.SuppressDefaults;
                pref.SuppressDefaults = true;
            }
        }

        /// <summary>
        /// Restores SuppressDefaults before throwing, so a failed save does not leave it forced on.
        /// Only a success marks the object as existing and clean.
        /// </summary>
        void PostSerialize(IDbSingleTableObjectMapping obj, bool previousSuppress, bool success = true)
        {
            if (obj is IDbPreferenceObject pref)
            {
                pref.SuppressDefaults = previousSuppress;
            }
            if (!success)
            {
                throw new PritatiaDatabaseException($"Failed to save obj:{obj}");
            }
            if (obj is IDbObject dbo)
            {
                dbo.Exists = true;
                dbo.Dirty = false;
            }
        }
        /// <summary>
        /// Saves one object. It checks editability, updates by key when tryUpdate is set, and
        /// inserts when the update changed zero rows. For example, an update that changes 0 rows
        /// followed by an insert of 1 row succeeds. An update that changes 2 rows skips the insert
        /// and then throws, because success requires exactly one row.
        /// </summary>
        public void Serialize(IDbSingleTableObjectMapping obj, bool tryUpdate = true)
        {
            PermissionService.TestEditable(obj);

            PreSerialize(obj, out var pritatiaPathObject, out bool suppressDefaults);

            // A null update means no key property had a usable value, so the code goes straight to
            // the insert.
            var updateCmd = tryUpdate ? GenerateSqlUpdate(obj) : null;
            var numRowsAffected = 0;
            if (updateCmd != null)
            {
                using (IDbCommand cmd = _connection.CreateCommand())
                {
                    cmd.CommandText = updateCmd;
                    numRowsAffected = ExecuteNonQuery(cmd);
                    Logger.Debug($"svng:{obj}[{numRowsAffected}]:{updateCmd}");
                }
            }

            // Zero also covers a failed update, because ExecuteNonQuery logs errors and returns 0.
            if (numRowsAffected == 0)
            {
                // A row being inserted is treated as new: Created gets the current time and
                // Modified is reset to 0.
                if (pritatiaPathObject != null)
                {
                    pritatiaPathObject.Created = Time.Now;
                    pritatiaPathObject.Modified = 0;
                }
                var insertCmd = GenerateSqlInsert(obj);
                // Held across the insert and the row-id query, so no other operation that takes
                // _monitor runs between them.
                lock (_monitor)
                using (IDbCommand cmd = _connection.CreateCommand())
                {
                    cmd.CommandText = insertCmd;
                    numRowsAffected = ExecuteNonQuery(cmd);
                    if (numRowsAffected == 1)
                    {
                        long rowId = 0;
                        // SQLite connections expose the last inserted row id directly. Any other
                        // connection is asked with a SCOPE_IDENTITY query on the same command.
                        SQLiteConnection sqlConn = _connection as SQLiteConnection;
                        if (sqlConn != null)
                        {
                            rowId = sqlConn.LastInsertRowId;
                        }
                        else
                        {
                            cmd.CommandText = "select SCOPE_IDENTITY()";
                            try
                            {
                                object returnVal = cmd.ExecuteScalar();
                                if (returnVal != null)
                                {
                                    // Text that does not parse leaves rowId at 0, because TryParse
                                    // sets its out value to 0 on failure.
                                    long.TryParse(returnVal.ToString(), out rowId);
                                }
                            }
                            catch (Exception e)
                            {
                                rowId = 0;
                                Logger.Warning("getting id:" + e.Message);
                            }
                        }

                        // A rowId of 0 means the id is unknown, and the object's Id is left as it
                        // was.
                        if (obj is IPritatiaAutoRowId pritatiaAuto && rowId != 0)
                        {
                            pritatiaAuto.Id = rowId;
                        }
                    }

                    Logger.Debug($"insrt req:[{numRowsAffected}]{insertCmd}");
                }
            }
            // Exactly one affected row counts as success, whether it came from the update or the
            // insert.
            PostSerialize(obj, suppressDefaults, numRowsAffected == 1);
        }

        /// <summary>
        /// Creates and disposes its own command. No lock is taken and no open check is made.
        /// </summary>
        internal int ExecuteNonQuery(string sql)
        {
            int num = 0;
            using (IDbCommand cmd = _connection.CreateCommand())
            {
                cmd.CommandText = sql;
                num = ExecuteNonQuery(cmd);
            }
            return num;
        }
        /// <summary>
        /// Errors are logged with the SQL and turned into 0, so callers see a failed statement the
        /// same way as one that matched no rows.
        /// </summary>
        internal int ExecuteNonQuery(IDbCommand insertCmd)
        {
            int num = 0;
            try
            {
                num = insertCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Logger.Error("nonqry:" + ex.Message + ":[" + insertCmd.CommandText + "]");
            }

            return num;
        }

        /// <summary>
        /// Builds a "col=value AND " pair for every InsertOnly key property that has a DbFieldName.
        /// It throws when such a key is null. The trailing " AND " is kept, so key cid=5 gives "
        /// where cid=5 AND ", and a type without keys gives the bare prefix.
        /// </summary>
        private string GenFilterWhere(IDbSingleTableObjectMapping obj)
        {
            var where = WherePrefix;
            foreach (PropertyInfo pInfo in obj.GetType().GetProperties())
            {
                DbInsertOnlyField[] dbInserts = (DbInsertOnlyField[])pInfo.GetCustomAttributes(typeof(DbInsertOnlyField), true);
                if (dbInserts != null && dbInserts.Length > 0)
                {
                    if (dbInserts[0].InsertOnly)
                    {
                        DbFieldName[] dbNames = (DbFieldName[])pInfo.GetCustomAttributes(typeof(DbFieldName), true);
                        if (dbNames != null && dbNames.Length > 0)
                        {
                            var pVal = pInfo.GetValue(obj);
                            if (pVal != null)
                            {
                                where += dbNames[0].Name + "=";
                                var dbVal = Converter.ToDbType(pVal);
                                if (dbVal is string s)
                                {
                                    where += FormatSqlStatementString(s);
                                }
                                else if (dbVal is DBNull || dbVal == null)
                                {
                                    where += " is NULL";
                                }
                                else
                                {
                                    where += dbVal != null ? dbVal.ToString() : null;
                                }

                                where += " AND ";
                            }
                            else
                            {
                                throw new PritatiaDatabaseException("Key column is null" + pInfo.Name + " of:" + obj.Table);
                            }
                        }
                    }
                }
            }

            return where;
        }

        /// <summary>
        /// Like the filter builder, but a null Nullable key becomes "col is NULL", and other null
        /// keys are skipped. It throws when no key was added. Keys cid=5 and name "a" give " where
        /// cid=5 AND name='a' " after the trim, if the converter returns 5 as a number.
        /// </summary>
        internal string GetWhere(IDbSingleTableObjectMapping obj)
        {
            var where = WherePrefix;
            foreach (PropertyInfo pInfo in obj.GetType().GetProperties())
            {
                DbInsertOnlyField[] dbInserts = (DbInsertOnlyField[])pInfo.GetCustomAttributes(typeof(DbInsertOnlyField), true);
                if (dbInserts != null && dbInserts.Length > 0)
                {
                    var pVal = pInfo.GetValue(obj);
                    bool isNullableType = Nullable.GetUnderlyingType(pInfo.PropertyType) != null;
                    if ((pVal != null || isNullableType) && dbInserts[0].InsertOnly)
                    {
                        DbFieldName[] dbNames = (DbFieldName[])pInfo.GetCustomAttributes(typeof(DbFieldName), true);
                        where += dbNames[0].Name;
                        var dbVal = Converter.ToDbType(pVal);
                        if (dbVal is string s)
                        {
                            where += "=" + FormatSqlStatementString(s);
                        }
                        else if (dbVal is DBNull || dbVal == null)
                        {
                            where += " is NULL";
                        }
                        else
                        {
                            where += "=" + (dbVal != null ? dbVal.ToString() : null);
                        }

                        where += " AND ";
                    }
                }
            }

            if (where == WherePrefix)
            {
                Logger.Error("Upd w/o key attr:" + obj);
                throw new PritatiaDatabaseException("No db key for :" + obj + " use the " + "DbInsertOnlyField" + " attribute on all primary keys.");
            }

            where = where.Substring(0, where.Length - 4);
            return where;
        }

        /// <summary>
        /// Builds an update in which InsertOnly keys go into the WHERE clause and other writable
        /// columns go into SET. With propNames, only the named properties are set. For example,
        /// table chan with key cid=5 and label "x" gives "update chan set label='x' where cid=5 ;".
        /// A property with DbInsertOnlyField whose InsertOnly flag is false appears in neither
        /// part.
        /// </summary>
        internal string GenerateSqlUpdate(IDbSingleTableObjectMapping obj, string[] propNames = null)
        {
            var sqlCommand = "update " + obj.Table + " set ";
            var where = WherePrefix;

            foreach (PropertyInfo propInfo in obj.GetType().GetProperties())
            {
                DbFieldName[] dbNames = (DbFieldName[])propInfo.GetCustomAttributes(typeof(DbFieldName), true);

                DbInsertOnlyField[] dbInserts = (DbInsertOnlyField[])propInfo.GetCustomAttributes(typeof(DbInsertOnlyField), true);
                // not readonly (IE dont update these fields, IE db manned handled probably)
                if (dbNames != null && dbNames.Length > 0 && !dbNames[0].ReadOnly)
                {
                    var pVal = propInfo.GetValue(obj);
                    bool isNullableType = Nullable.GetUnderlyingType(propInfo.PropertyType) != null;
                    bool isNamed = propNames != null && Array.Exists(propNames, p => p.Equals(propInfo.Name));
                    // A null on a non-nullable property type skips the column, so the update never
                    // clears it, unless the property is one of the named ones. A null on a
                    // Nullable<T> or a named property is written as NULL, or matched with "is NULL"
                    // when it is a key.
                    if (pVal != null || isNullableType || isNamed)
                    {
                        if (dbInserts != null && dbInserts.Length > 0) // insert only and not readonly (goes in where clause)
                        {
                            if (dbInserts[0].InsertOnly)
                            {
                                where += dbNames[0].Name;
                                var dbVal = Converter.ToDbType(pVal);
                                if (dbVal is string s)
                                {
                                    where += "=" + FormatSqlStatementString(s);
                                }
                                else if (dbVal is DBNull || dbVal == null)
                                {
                                    where += " is NULL";
                                }
                                else
                                {
                                    where += "=" + (dbVal != null ? dbVal.ToString() : null);
                                }

                                where += " AND "; // using all these instead of joining, do attach this to each pair i.e Prop=value AND
                            }
                        }
                        else if (propNames == null || isNamed)
                        {
                            sqlCommand = sqlCommand + dbNames[0].Name + "=";
                            var dbVal = Converter.ToDbType(pVal);
                            if (dbVal is string s)
                            {
                                sqlCommand += FormatSqlStatementString(s) + ",";
                            }
                            else if (dbVal is DBNull || dbVal == null)
                            {
                                sqlCommand += "NULL,";
                            }
                            else
                            {
                                sqlCommand += (dbVal != null ? dbVal.ToString() : null) + ",";
                            }
                        }
                    }
                }
            }

            // Removes the trailing comma. If no SET column was added, it instead cuts the space
            // after "set".
            sqlCommand = sqlCommand.Substring(0, sqlCommand.Length - 1);

            // Without a key the update could match every row, so null is returned. Serialize then
            // inserts and SerializeProperty skips the update.
            if (where == WherePrefix)
            {
                Logger.Info("Upd w/o key attr:" + sqlCommand);
                where = "";
                return null;
            }

            where = where.Substring(0, where.Length - 4);

            return sqlCommand + where + ";";
        }

        /// <summary>
        /// Writes every writable property with a non-null value, keys included. Null properties are
        /// left out of the column list, so the database fills them in. For example, cid=5 and label
        /// "x" on table chan give "insert into chan (cid,label) values (5,'x');". If no column
        /// qualifies, Substring receives -1 and throws.
        /// </summary>
        internal static string GenerateSqlInsert(IDbSingleTableObjectMapping obj, IPritatiaDbValueConverter converter)
        {
            var sqlCommand = "insert into " + obj.Table + " ";
            var columnNames = "";
            var columnValues = "";
            foreach (PropertyInfo propInfo in obj.GetType().GetProperties())
            {
                DbFieldName[] dbNames = (DbFieldName[])propInfo.GetCustomAttributes(typeof(DbFieldName), true);

                if (dbNames != null && dbNames.Length > 0 && !dbNames[0].ReadOnly)
                {
                    var pVal = propInfo.GetValue(obj);
                    if (pVal != null)
                    {
                        columnNames = columnNames + dbNames[0].Name + ",";
                        var dbVal = converter.ToDbType(pVal);
                        if (dbVal is string s)
                        {
                            columnValues += FormatSqlStatementString(s) + ",";
                        }
                        else if (dbVal is DBNull || dbVal == null)
                        {
                            columnValues += "NULL,";
                        }
                        else
                        {
                            columnValues += (dbVal != null ? dbVal.ToString() : null) + ",";
                        }
                    }
                }
            }

            columnNames = "(" + columnNames.Substring(0, columnNames.Length - 1) + ")";
            columnValues = "(" + columnValues.Substring(0, columnValues.Length - 1) + ")";
            sqlCommand = sqlCommand + columnNames + " values " + columnValues + ";";
            return sqlCommand;
        }

        /// <summary>
        /// Uses this database's converter for the values.
        /// </summary>
        internal string GenerateSqlInsert(IDbSingleTableObjectMapping obj)
        {
            return GenerateSqlInsert(obj, this.Converter);
        }
        #region IDisposable Support
        /// <summary>
        /// Only an explicit Dispose closes and disposes the connection; the finalizer path just
        /// drops the reference. Both paths mark the object disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _connection?.Close();
                    _connection?.Dispose();
                }

                _connection = null;

                _disposedValue = true;
            }
        }

        /// <summary>
        /// Releases nothing itself; calls Dispose(false).
        /// </summary>
        ~PritatiaDatabase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Suppresses the finalizer, since the connection has already been closed here.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// For example, a database named main at version 3 gives "main,v:3,conn:[Open]".
        /// </summary>
        public override string ToString()
        {
            return $"{this.Name},v:{Version},conn:[{_connection?.State}]";
        }

        /// <summary>
        /// <para>Persist a single property of the object.</para>
        /// <para>Tries an update of that property first and, if no row was updated and tryInsert is set, inserts the whole object.</para>
        /// <para>Throws if the object may not be edited or if no single row was saved.</para>
        /// </summary>
        public void SerializeProperty(IDbSingleTableObjectMapping obj, string propertyName, bool tryInsert = true)
        {
            PermissionService.TestEditable(obj);

            // With a single name, SET contains only that property. A null value for it is written
            // as NULL rather than skipped.
            var updateCmd = GenerateSqlUpdate(obj, new[] { propertyName });
            var numRowsAffected = 0;
            if (!string.IsNullOrEmpty(updateCmd))
            {
                using (IDbCommand cmd = _connection.CreateCommand())
                {
                    cmd.CommandText = updateCmd;
                    numRowsAffected = ExecuteNonQuery(cmd);
                }
            }

            var updateFail = numRowsAffected != 1;

            if (numRowsAffected != 1 && tryInsert)
            {
                // The insert writes the whole object, not only the named property.
                var insertCmd = this.GenerateSqlInsert(obj);
                if (insertCmd != null)
                {
                    using (IDbCommand cmd = _connection.CreateCommand())
                    {
                        cmd.CommandText = insertCmd;
                        numRowsAffected = ExecuteNonQuery(cmd);
                    }
                }
            }
            if (numRowsAffected != 1)
            {
                var msg = $"Saving:{propertyName} of {obj.Table}|{updateCmd}:{numRowsAffected}:{tryInsert}:{updateFail}";
                Logger.Error(msg);
                throw new PritatiaDatabaseException(msg);
            }

        }

        /// <summary>
        /// Returns the parameter without adding it to the command's Parameters collection; the
        /// caller has to add it.
        /// </summary>
        public static IDbDataParameter CreateSqlCommandParameter(IDbCommand cmd, string name, object value)
        {
            var p = cmd.CreateParameter();
            p.ParameterName = name;
            p.Value = value;
            return p;
        }
    }

}
