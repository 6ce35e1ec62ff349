namespace Pritatia.Efi.Database.Objects
{
    /// <summary>
    /// Maps to the PritatiaEnumeration type in the EFI database
    /// </summary>
    public class PritatiaEnumeration : IDbSingleTableObjectMapping
    {
        #region ORM
        /// <summary>
        /// Maps to the id field of the tblPritatiaEnums table in the database
        /// </summary>
        [DbFieldName("id")]
        public int Id { get; set; }

        /// <summary>
        /// Maps to the source field of the tblPritatiaEnums table in the database. Typically this string maps to a column name in some external table. 
        /// </summary>
        [DbFieldName("source")]
        public string Source { get; set; }
        #endregion

        #region IDbObject Support
        /// <summary>
        /// Not fixed in code; whoever loads the row sets the table name.
        /// </summary>
        public string Table { get; set; }
        #endregion
    }
}
