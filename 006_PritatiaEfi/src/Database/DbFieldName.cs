namespace Pritatia.Efi.Database
{
    /// <summary>
    /// Maps a property to a column. ReadOnly columns are read but never inserted or updated.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class DbFieldName : Attribute
    {
        public DbFieldName(string name, bool readOnly = false)
        {
            Name = name;
            ReadOnly = readOnly;
            QueryAlias = name;
        }

        public string Name { get; }
        public bool ReadOnly { get; }
        public string QueryAlias { get; set; }
        public bool Relation { get; set; }
    }

    /// <summary>
    /// Marks a key column: written on insert, used in the where clause of updates.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class DbInsertOnlyField : Attribute
    {
        public DbInsertOnlyField(bool insertOnly = true)
        {
            InsertOnly = insertOnly;
        }

        public bool InsertOnly { get; }
    }

    /// <summary>
    /// Holds the database monitor until disposed.
    /// </summary>
    public sealed class DbLock : IDisposable
    {
        private readonly object _monitor;

        public DbLock(object monitor)
        {
            _monitor = monitor;
            Monitor.Enter(_monitor);
        }

        public void Dispose()
        {
            Monitor.Exit(_monitor);
        }
    }

    public class PritatiaDatabaseException : PritatiaSystemException
    {
        public PritatiaDatabaseException(string message) : base(Sdk.Errors.DbUnknown, message)
        {
        }
    }
}
