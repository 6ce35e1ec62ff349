/*
 * Builds SQL text for boolean parameters, including their full name, joined to tblParameters and
 * tblBooleanUnits, optionally restricted to a single parameter id.
 */
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Db
{
    public class BooleanParameterQueryStringBuilder : PritatiaProductDbQueryBuilder
    {
        internal const string BooleanParameterQueryStringColumns = "p.id, label, p.description, fullName, toolTip, zero, nonZero, bu.id as unitId";
        /// <summary>
        /// Query string for a single parameter (note: single quotes required around string parameters!)
        /// </summary>
        internal const string BooleanParameterQueryString = @"SELECT p.id, label, p.description, fullName, toolTip, zero, nonZero, bu.id as unitId FROM tblBooleanParameters bools
                                                    INNER JOIN tblParameters p ON bools.parameterId = p.id
                                                    INNER JOIN tblBooleanUnits bu ON bu.id = bools.booleanId
                                                    WHERE 1 = 1%%PARAM_FILTER%%;";

        private BooleanParameterQueryStringBuilder() : base(-1)
        {
        }

        public BooleanParameterQueryStringBuilder(int parameterId) : base(-1, parameterId)
        {
        }

        /// <summary>
        /// The id is appended as " AND p.id = n" after WHERE 1 = 1, so no separate WHERE handling
        /// is needed; with parameterId 9 the result ends WHERE 1 = 1 AND p.id = 9;. Without a
        /// filter the marker becomes empty and all rows match.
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
