/*
 * Reads and writes typed settings as text rows in tblSettings, keyed by name. Every typed Get and
 * Set overload funnels into TryGet(name, Type, out) or Set<T>. Each of those holds the database
 * lock while it runs one parameterized command on the shared connection. Values are turned into
 * text and back with the type's TypeDescriptor converter in the invariant culture, except
 * PritatiaUUID, which goes through its string constructor and ToString.
 */
using Pritatia.Efi.Logging;
using Pritatia.Efi.UserSettings;
using System.ComponentModel;
using System.Data;

namespace Pritatia.Efi.Database
{
    /// <summary>
    /// Settings kept as name/value text rows in the tblSettings table of a database (the user
    /// database). A missing or unreadable value gives the caller's default.
    /// </summary>
    public class ApplicationSettingsImp : ISettings
    {
        private const string SelectSql = "select value from tblSettings where name = @name;";
        /// <summary>
        /// With SQLite's insert or replace, a row that clashes with an existing one on a unique key
        /// is deleted and the new row is inserted in its place.
        /// </summary>
        private const string UpsertSql = "insert or replace into tblSettings (name, value) values (@name, @value);";

        private readonly PritatiaDatabase _database;
        private readonly IPritatiaLogger _logger;

        public ApplicationSettingsImp(PritatiaDatabase database, IPritatiaLogger logger)
        {
            _database = database;
            _logger = DebugLogger.SafeLogger(logger);
        }

        public PritatiaUUID Get(string name, PritatiaUUID defaultId) => Get<PritatiaUUID>(name, defaultId);
        public string Get(string name, string defaultStr = "") => Get<string>(name, defaultStr);
        public int Get(string name, int defaultInt = 0) => Get<int>(name, defaultInt);
        public bool Get(string name, bool defaultBool = false) => Get<bool>(name, defaultBool);
        public double Get(string name, double defaultBool = 0.0) => Get<double>(name, defaultBool);
        public T Get<T>(string name) => Get<T>(name, default(T));

        public T Get<T>(string name, T defaultValue)
        {
            // A missing or unconvertible value gives defaultValue instead of an exception. For
            // example, stored text "abc" read as int returns the default.
            return TryGet(name, typeof(T), out object value) ? (T)value : defaultValue;
        }

        public bool TryGet<T>(string name, out T value)
        {
            bool found = TryGet(name, typeof(T), out object v);
            value = found ? (T)v : default(T);
            return found;
        }

        public bool TryGet(string name, Type t, out object value)
        {
            value = null;
            try
            {
                string text;
                using (_database.GetLock())
                {
                    using (IDbCommand cmd = _database.Connection.CreateCommand())
                    {
                        cmd.CommandText = SelectSql;
                        cmd.Parameters.Add(PritatiaDatabase.CreateSqlCommandParameter(cmd, "@name", name));
                        // ExecuteScalar gives null when no row matches, and the as cast also turns
                        // a value that is not text into null. Both cases are reported as not
                        // found.
                        text = cmd.ExecuteScalar() as string;
                    }
                }

                if (text == null)
                {
                    return false;
                }

                // The invariant culture matches Set, so a double stored as "1.5" reads back the
                // same under any locale. A conversion failure is caught below.
                value = t == typeof(PritatiaUUID) ? new PritatiaUUID(text) : TypeDescriptor.GetConverter(t).ConvertFromInvariantString(text);
                return true;
            }
            catch (Exception ex)
            {
                // Failures in the query and in the conversion alike are logged and reported as not
                // found rather than thrown.
                _logger.Error($"Setting get {name}:{t.Name}:{ex.Message}");
                return false;
            }
        }

        public void Set<T>(string name, T value)
        {
            // Unlike TryGet, Set lets database and conversion errors propagate to the caller.
            string text = value is PritatiaUUID ? value.ToString() : TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value);
            using (_database.GetLock())
            {
                using (IDbCommand cmd = _database.Connection.CreateCommand())
                {
                    cmd.CommandText = UpsertSql;
                    cmd.Parameters.Add(PritatiaDatabase.CreateSqlCommandParameter(cmd, "@name", name));
                    cmd.Parameters.Add(PritatiaDatabase.CreateSqlCommandParameter(cmd, "@value", text));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void Set(string name, PritatiaUUID id) => Set<PritatiaUUID>(name, id);
        public void Set(string name, string str) => Set<string>(name, str);
        public void Set(string name, int anInt) => Set<int>(name, anInt);
        public void Set(string name, bool aBool) => Set<bool>(name, aBool);
        public void Set(string name, double aDouble) => Set<double>(name, aDouble);
    }
}
