using System.Data;

namespace Pritatia.Efi.Database
{
    /// <summary>
    /// Maps reader rows to objects and writes mapped objects back.
    /// </summary>
    public interface IDbSerialization
    {
        TObj ObjectFrom<TObj>(IDataReader currReader);
        void SetObjectFrom<TObj>(IDataReader currReader, TObj instance);

        // the following functions into/from objects specialized for serialization to Pritatia.Efi.Db database files
        TObj Deserialize<TObj>(long id) where TObj : IDbSingleTableObjectMapping;
        /// <summary>
        /// Overloads look up by key types long, int, uint or PritatiaUUID.
        /// </summary>
        TObj Deserialize<TObj>(int id) where TObj : IDbSingleTableObjectMapping;
        TObj Deserialize<TObj>(uint id) where TObj : IDbSingleTableObjectMapping;
        TObj Deserialize<TObj>(PritatiaUUID id) where TObj : IDbSingleTableObjectMapping;
        /// <summary>
        /// Each query-string form runs the given SQL text and maps the rows it returns.
        /// </summary>
        TObj DeserializeFrom<TObj>(string queryString) where TObj : IDbSingleTableObjectMapping;
        TObj[] DeserializeAll<TObj>() where TObj : IDbSingleTableObjectMapping;
        TObj[] DeserializeAll<TObj>(string queryString) where TObj : IDbSingleTableObjectMapping;
        /// <summary>
        /// By default tries an update; pass false to skip it.
        /// </summary>
        void Serialize(IDbSingleTableObjectMapping obj, bool tryUpdate = true);
        void SerializeProperty(IDbSingleTableObjectMapping obj, string propertyName, bool tryInsert = true);
    }
}
