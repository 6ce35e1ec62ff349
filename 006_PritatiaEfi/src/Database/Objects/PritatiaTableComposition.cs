using Pritatia.Efi.Db;
using Sdk = Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Database.Objects
{
    /// <summary>
    /// Tableifies the Database.Objects.PritatiaTable class, accomodates ORM and inherits from a skinny parameter for cache manipulation
    /// </summary>
    public class PritatiaTableComposition : ScalarParameter
    {
        /// <summary>
        /// Reports the table class even though it inherits from ScalarParameter.
        /// </summary>
        public override PritatiaDbValueTypes Class => PritatiaDbValueTypes.Table;

        public bool PartOf(Sdk.Parameters p)
        {
            return PartOf((uint)p);
        }

        /// <summary>
        /// True when p is a direct axis of this table, meaning the same id and that axis's Indirect
        /// flag is clear. A null axis id never matches.
        /// </summary>
        public bool PartOf(uint p)
        {
            return (p == XAxisDbId && !AttributeFlags.HasFlag(TableAttributes.XAxisIndirect))
                ||
                (p == YAxisDbId && !AttributeFlags.HasFlag(TableAttributes.YAxisIndirect))
                ;
        }

        #region ORM Group
        /// <summary>
        /// Maps to the xAxisPId field of the tblParameterTables table in the database.
        /// </summary>
        [DbFieldName("xAxisPId")]
        public Sdk.Parameters? XAxisId { get; set; }

        /// <summary>
        /// Maps to the yAxisPId field of the tblParameterTables table in the database.
        /// </summary>
        [DbFieldName("yAxisPId")]
        public Sdk.Parameters? YAxisId { get; set; }

        /// <summary>
        /// Maps the same xAxisPId column as XAxisId, as a raw number for comparisons in PartOf.
        /// </summary>
        [DbFieldName("xAxisPId")]
        public uint? XAxisDbId { get; set; }

        [DbFieldName("yAxisPId")]
        public uint? YAxisDbId { get; set; }

        /// <summary>
        /// Maps to the attributeFlags field of the tblParameterTables table in the database.
        /// </summary>

        [DbFieldName("attributeFlags")]
        public TableAttributes AttributeFlags { get; set; }

        /// <summary>
        /// Maps to the xAxisChannelPId field of the tblParameterTables table in the database.
        /// </summary>
        [DbFieldName("xAxisChannelPId")]
        public uint? XAxisChannelPId { get; set; }

        /// <summary>
        /// Maps to the yAxisChannelPId field of the tblParameterTables table in the database.
        /// </summary>
        [DbFieldName("yAxisChannelPId")]
        public uint? YAxisChannelPId { get; set; }
        #endregion

        #region IDbObject Support
        public string Table => "tblParameterTables";
        #endregion

        public override string ToString()
        {
            return $"Table({Id}[{XAxisId}][{YAxisId}])";
        }
    }
}
