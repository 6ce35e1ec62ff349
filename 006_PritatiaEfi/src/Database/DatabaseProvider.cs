using Pritatia.Efi.Logging;
using Pritatia.Efi.Resources;
using System.Data;

namespace Pritatia.Efi.Database
{
    /// <summary>
    /// Opens each database once and hands out the shared instance. Writable databases (the user
    /// database) live under the data root and are created on first open; the read-only product
    /// database is deployed beside the assembly in db/, built from its .sql file on first open.
    /// </summary>
    public class DatabaseProvider : IDatabaseProvider
    {
        private static DatabaseProvider _instance;
        private static readonly object _lock = new object();

        private readonly Dictionary<Type, PritatiaDatabase> _databases = new Dictionary<Type, PritatiaDatabase>();
        private readonly IPritatiaLogger _logger;

        private DatabaseProvider(IPritatiaLogger logger)
        {
            _logger = DebugLogger.SafeLogger(logger);
        }

        public static DatabaseProvider Instance => GetProvider();

        public static DatabaseProvider GetProvider() => GetProvider(null);

        public static DatabaseProvider GetProvider(IPritatiaLogger logger)
        {
            lock (_lock)
            {
                return _instance ??= new DatabaseProvider(logger);
            }
        }

        public static void DestroyInstance()
        {
            lock (_lock)
            {
                if (_instance != null)
                {
                    foreach (var db in _instance._databases.Values)
                    {
                        db.Dispose();
                    }

                    _instance = null;
                }
            }
        }

        public TDatabase GetDatabase<TDatabase>() where TDatabase : PritatiaDatabase
        {
            lock (_lock)
            {
                if (!_databases.TryGetValue(typeof(TDatabase), out PritatiaDatabase db))
                {
                    db = Open((TDatabase)Activator.CreateInstance(typeof(TDatabase), _logger));
                    _databases[typeof(TDatabase)] = db;
                }

                return (TDatabase)db;
            }
        }

        private PritatiaDatabase Open(PritatiaDatabase db)
        {
            var locator = LocatorProvider.Instance.GetLocator<IDatabaseLocator>();
            var readOnly = db.IsDefaultReadOnlyDb;
            var resource = locator.Locate(db.Name, readOnly ? DatabaseDisposition.Deployed : DatabaseDisposition.Installed);
            var path = resource.Location.LocalPath;
            var isNew = !resource.Available;

            if (readOnly)
            {
                CreateFromSql(path);
            }

            _logger.Info($"Open db:{path} new:{isNew}");
            db.Connection = PritatiaDbHelper.CreateConnection(resource.Location, readOnly);
            if (isNew && !readOnly && db is IMigratableDb migratable)
            {
                migratable.Create(db.Connection);
            }

            return db;
        }

        /// <summary>
        /// Builds a read-only database from the script of the same name (.sql) beside it, when the
        /// database is missing or older than the script.
        /// </summary>
        private static void CreateFromSql(string dbPath)
        {
            var sqlPath = System.IO.Path.ChangeExtension(dbPath, ".sql");
            if (!File.Exists(sqlPath) || (File.Exists(dbPath) && File.GetLastWriteTimeUtc(dbPath) >= File.GetLastWriteTimeUtc(sqlPath)))
            {
                return;
            }

            File.Delete(dbPath);

            using (IDbConnection connection = PritatiaDbHelper.CreateConnection(new Uri(dbPath)))
            {
                connection.Open();
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = File.ReadAllText(sqlPath);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
