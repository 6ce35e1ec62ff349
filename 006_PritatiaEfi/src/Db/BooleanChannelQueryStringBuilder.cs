/*
 * Builds SQL text for boolean parameter rows joined to their parameter and their boolean unit,
 * optionally narrowed to one id through the base class's filter.
 */
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Db
{
    public class BooleanChannelQueryStringBuilder : PritatiaProductDbQueryBuilder
    {
        internal const string BooleanParameterQueryColumns = "p.id, label, p.description, toolTip, zero, nonZero, bu.id as unitId";
        /// <summary>
        /// Query string for a single parameter (note: single quotes required around string parameters!)
        /// </summary>
        internal const string BooleanParameterQueryString = @"SELECT p.id, label, p.description, toolTip, zero, nonZero, bu.id as unitId FROM tblBooleanParameters bools
                                                    INNER JOIN tblParameters p ON bools.parameterId = p.id
                                                    INNER JOIN tblBooleanUnits bu ON bu.id = bools.booleanId
                                                    WHERE 1 = 1%%PARAM_FILTER%%;";

        private BooleanChannelQueryStringBuilder() : base(-1)
        {
        }

        public BooleanChannelQueryStringBuilder(int channelId) : base(-1, channelId)
        {
        }

        /// <summary>
        /// The fixed WHERE 1 = 1 lets the filter text always start with AND; for a filter of 42 the
        /// query ends WHERE 1 = 1 AND p.id = 42;, and when unfiltered the marker is replaced by an
        /// empty string, so every row matches.
        /// </summary>
        public override string ToString()
        {
            var filterString = "";

            if (Filtered)
            {
                filterString = " AND p.id = " + Filter.ToString();
            }

            var ret = BooleanParameterQueryString.Replace(EntityFilterStringToken, filterString);

            return ret;
        }
    }
}
