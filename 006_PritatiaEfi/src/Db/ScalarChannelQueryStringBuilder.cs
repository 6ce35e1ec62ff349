/*
 * Builds SQL text for one product's scalar channels as a UNION of two halves: channels that have a
 * per-product limit override row, and every other channel read with its default limits from
 * tblScalarLimits. The NOT IN subquery keeps a channel from appearing in both halves. ToString
 * fills in the product id and an optional single-channel filter.
 */
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Db
{
    public class ScalarChannelQueryStringBuilder : PritatiaProductDbQueryBuilder
    {
        private const string ScalarChannelColumns = "c.id, label, c.description, toolTip, color, minDescription, maxDescription, prefix, suffix, format, su.type, su.id as unit";
        public const string ScalarChannelQueryString = @"SELECT c.id, label, c.description, toolTip, color, minDescription, maxDescription, prefix, suffix, format, su.type, su.id as unit FROM tblProductChannelLimitOverrides overs
                                                    INNER JOIN tblChannels c ON overs.channelId = c.id
                                                    INNER JOIN tblScalarChannels sc ON c.id = sc.channelId                                                     
                                                    INNER JOIN tblScalarUnits su ON su.id = sc.unitId
                                                    INNER JOIN luFormats f ON su.formatId = f.id
                                                    WHERE productId = @productId%%PARAM_FILTER%% UNION SELECT c.id, label, c.description, toolTip, color, minDescription, maxDescription, prefix, suffix, format, su.type, su.id as unit FROM tblChannels c 
                                                    INNER JOIN tblScalarChannels sc ON c.id = sc.channelId 
                                                    INNER JOIN tblScalarUnits su ON su.id = sc.unitId
                                                    INNER JOIN tblScalarLimits sl ON sc.limitId = sl.id
                                                    INNER JOIN luFormats f ON su.formatId = f.id
                                                    WHERE c.id NOT IN 
                                                            (SELECT c.id 
                                                            FROM tblProductChannelLimitOverrides overs 
                                                            INNER JOIN tblChannels c ON overs.channelId = c.id 
                                                            WHERE productId = @productId)%%PARAM_FILTER%%;";
       
        /// <summary>
        /// Product-only form: no channel id reaches the base class.
        /// </summary>
        public ScalarChannelQueryStringBuilder(int productId) : base(productId)
        {
        }

        public ScalarChannelQueryStringBuilder(int productId, int channelId) : base(productId, channelId)
        {
        }

        /// <summary>
        /// Both halves carry the product placeholder and the filter marker, and Replace fills every
        /// occurrence; with productId 7 and channelId 12 each half gets productId = 7 and AND c.id
        /// = 12, the second half's filter coming after the subquery's closing parenthesis so it
        /// narrows the outer select.
        /// </summary>
        public override string ToString()
        {
            var ret = ScalarChannelQueryString.Replace("@productId", ProductId.ToString());

            var filterString = "";

            if (Filtered)
            {
                filterString = " AND c.id = " + Filter.ToString();
            }

            ret = ret.Replace(EntityFilterStringToken, filterString);

            return ret;
        }
    }

}
