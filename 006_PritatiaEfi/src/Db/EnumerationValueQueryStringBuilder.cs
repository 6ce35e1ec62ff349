/*
 * Builds SQL text listing the enumeration values a parameter offers for a given product and
 * firmware version. Each builder fills named placeholders in a constant query by plain string
 * replacement, taking the product id and parameter id from the base class and holding the firmware
 * version itself. The current form reads values through tblUnifiedProductEnumerations from a
 * lookup table chosen by the caller, while the legacy form walks parameter, product and enum link
 * tables.
 */
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Db
{
    public class BaseEnumerationParameterQueryStringBuilder : PritatiaProductDbQueryBuilder
    {
        private BaseEnumerationParameterQueryStringBuilder() : base(-1)
        {
        }
        /// <summary>
        /// Firmware version substituted into the range test; fixed at construction.
        /// </summary>
        public int FirmwareVersion { get; private set;}

        public BaseEnumerationParameterQueryStringBuilder(int productId, int parameterId, int firmwareVersion) : base(productId, parameterId)
        {
            this.FirmwareVersion = firmwareVersion;
        }
    }

    /// <summary>
    /// Selects id and description rows from a caller-supplied lookup table for one enum, ordered by
    /// position.
    /// </summary>
    public class EnumerationParameterQueryStringBuilder : BaseEnumerationParameterQueryStringBuilder
    {
        private string _source;
        private int _enumId;
        
        /// <summary>
        /// Query string for a single EnumValue for a known enum
        /// </summary>
        internal const string EnumerationParameterQueryString = @"SELECT lu.id, lu.description FROM @SourceLookup lu
                                    JOIN tblUnifiedProductEnumerations upe on upe.valueId = lu.id 
                                    WHERE   parameterId = @parameterId AND enumId = @enumId AND productId = @productId AND 
                                            @firmwareVersion >= minVersion AND @firmwareVersion < COALESCE(maxVersion, 0xFFFFFFF)
                                    ORDER BY position;";
        
        public EnumerationParameterQueryStringBuilder(int productId, int parameterId, int enumId, string source, int firmwareVersion) : base(productId, parameterId, firmwareVersion)
        {
            _source = source;
            _enumId = enumId;
        }
        public override string ToString()
        {
            return EnumerationParameterQueryString.Replace("@productId", ProductId.ToString()).Replace("@firmwareVersion", FirmwareVersion.ToString()).Replace("@parameterId", this.Filter.ToString()).Replace("@enumId", _enumId.ToString()).Replace("@SourceLookup", _source);
        }
    }

    /// <summary>
    /// Older lookup that resolves values through tblEnumValueLinks and labels from tblEnumValues,
    /// returning the link value as id and ordering by the link's order column.
    /// </summary>
    public class LegacyEnumerationParameterQueryStringBuilder : PritatiaProductDbQueryBuilder
    {
        private LegacyEnumerationParameterQueryStringBuilder() : base(-1)
        {
        }
        public int FirmwareVersion { get; set; }

        public LegacyEnumerationParameterQueryStringBuilder(int productId, int parameterId, int firmwareVersion) : base(productId, parameterId)
        {
            this.FirmwareVersion = firmwareVersion;
        }

        /// <summary>
        /// All possible Enum Values for a specified parameter
        /// </summary>
        internal const string LegacyEnumerationParameterQueryString = @"SELECT links.[value] as id, ev.[label] as description FROM tblParameters params
                                    JOIN tblEnumerationParameters ep on ep.[parameterId] = params.id AND params.id = @parameterId
                                    JOIN tblProducts prods on prods.id = ep.productId AND ep.productId = @productId
                                    JOIN tblEnumValueLinks links on (links.[productId] = ep.productId AND ep.productId = @productId and ep.enumId = links.enumId)
                                    JOIN tblEnumValues ev on ev.[id] = links.[symbolId]
                                    WHERE @firmwareVersion >= links.[minVersion] AND @firmwareVersion < COALESCE(links.[maxVersion], 0xFFFFFFF)
                                    ORDER BY links.[order];";
        /// <summary>
        /// The parameter id comes from the base class's Filter, and the same half-open version
        /// range applies to each link row, with a null maxVersion treated as 0xFFFFFFF.
        /// </summary>
        public override string ToString()
        {
            return LegacyEnumerationParameterQueryString.Replace("@productId", ProductId.ToString()).Replace("@firmwareVersion", FirmwareVersion.ToString()).Replace("@parameterId", this.Filter.ToString());
        }
    }

    public class EnumerationChannelQueryStringBuilder : PritatiaProductDbQueryBuilder
    {
        public EnumerationChannelQueryStringBuilder(int productId, int channelId) : base(productId, channelId)
        {
        }

        public override string ToString()
        {
            throw new System.Exception("TODO - NOT IMPLEMENTED YET!: EnumerationChannelQueryStringBuilder");
        }
    }
}
