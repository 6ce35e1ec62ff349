namespace Pritatia.Efi.Database.Objects
{
    /// <summary>
    /// Keeps track of changed string instances, these are extremely rare but need to be client aware so they can update their caches.
    /// </summary>
    public class PritatiaStringInstance : IDbSingleTableObjectMapping
    {
        #region ORM
        /// <summary>
        /// Maps to the id field of the tblPritatiaStringInstances table in the database
        /// </summary>
        [DbFieldName("id")]
        public uint Id { get; set; }

        /// <summary>
        /// Maps to the value field of the tblPritatiaStringInstances table in the database.
        /// </summary>
        [DbFieldName("value")]
        public string Value { get; set; }
        #endregion

        #region IDbObject Support
        /// <summary>
        /// The table name is assigned by the caller.
        /// </summary>
        public string Table { get; set; }
        #endregion
    }
}
