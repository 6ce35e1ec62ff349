namespace Pritatia.Efi.Database.Objects
{
    /// <summary>
    /// An id and description pair used for lookup tables. The table name is set by the caller
    /// because many lookup tables share this shape.
    /// </summary>
    public class EnumerationValue : BaseDbObject,  IDbSingleTableObjectMapping, IEnumerationValue
    {
        public EnumerationValue()
        {
        }

        public EnumerationValue(long id, string description)
        {
            Id = id;
            // Assigned directly to the field, bypassing SetDbProperty so construction does not go
            // through the property setter.
            _description = description;
        }

        #region ORM
        private string _description;
        /// <summary>
        /// Maps to the id field of the luEnumerations table of the database
        /// </summary>
        [DbFieldName("id")]
        public long Id { get; set; }

        /// <summary>
        /// Maps to the description field of the luEnumerations table of the database
        /// </summary>
        [PritatiaString(StringIds.Description)]
        [DbFieldName("description")]
        public string Description
        {
            get => _description;
            // Goes through SetDbProperty, unlike the constructor.
            set => this.SetDbProperty(ref _description, value);
        }
        #endregion

        /// <summary>
        /// Left settable because the same type reads from different lookup tables.
        /// </summary>
        public string Table { get; set; }

        #region ToString
        public override string ToString()
        {
            return Description;
        }
        #endregion
    }
}
