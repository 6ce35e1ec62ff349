namespace Pritatia.Efi.Database
{
    /// <summary>
    /// Returns a database instance of the requested PritatiaDatabase type.
    /// </summary>
    public interface IDatabaseProvider
    {
        TDatabase GetDatabase<TDatabase>() where TDatabase : PritatiaDatabase;
    }
}
