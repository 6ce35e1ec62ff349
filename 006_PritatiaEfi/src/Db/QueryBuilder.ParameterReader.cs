/*
 * Builds SQL listing scalar parameters for one product. It unions the parameters that have a limit
 * override for that product with those that have none, optionally narrowed to a single parameter
 * id.
 */
using Pritatia.Efi.HTL;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Db
{
    #region ScalarParameterQueryStringBuilder
    public class ScalarParameterQueryStringBuilder : PritatiaProductDbQueryBuilder
    {
        private const string ScalarParameterColumns = @"p.id, label, p.description, p.fullName, toolTip, minDescription, maxDescription, prefix, suffix, format, su.type, su.id as unit";
        /// <summary>
        /// Both halves of the union contain the filter token, so the one id filter narrows each of
        /// them. Only the second half joins tblScalarLimits.
        /// </summary>
        internal const string ScalarParameterQueryString = @"SELECT p.id, label, p.description, p.fullName, toolTip, minDescription, maxDescription, prefix, suffix, format, su.type, su.id as unit FROM tblProductParameterLimitOverrides overs
                                                    INNER JOIN tblParameters p ON overs.parameterId = p.id
                                                    INNER JOIN tblScalarParameters sp ON p.id = sp.parameterId 
                                                    INNER JOIN tblScalarUnits su ON su.id = sp.unitId
                                                    INNER JOIN luFormats f ON su.formatId = f.id
                                                    WHERE productId = @productId%%PARAM_FILTER%% UNION SELECT p.id, label, p.description, p.fullName, toolTip, minDescription, maxDescription, prefix, suffix, format, su.type, su.id as unit FROM tblParameters p 
                                                    INNER JOIN tblScalarParameters sp ON p.id = sp.parameterId 
                                                    INNER JOIN tblScalarUnits su ON su.id = sp.unitId
                                                    INNER JOIN tblScalarLimits sr ON sp.limitId = sr.id
                                                    INNER JOIN luFormats f ON su.formatId = f.id
                                                    WHERE p.id NOT IN 
                                                            (SELECT p.id 
                                                            FROM tblProductParameterLimitOverrides overs 
                                                            INNER JOIN tblParameters p ON overs.parameterId = p.id 
                                                            WHERE productId = @productId) %%PARAM_FILTER%%;";

        public ScalarParameterQueryStringBuilder(int productId) : base(productId)
        { }

        public ScalarParameterQueryStringBuilder(int productId, int parameterId) : base(productId, parameterId)
        { }

        public override string ToString()
        {
            string retVal = ScalarParameterQueryString.Replace(@"@productId", ProductId.ToString());  // casting the int value to a non-sql enabled
            string filter = "";
            if (Filtered)
            {
                filter = @" AND p.id = " + Filter.ToString();
            }
            return retVal.Replace(EntityFilterStringToken, filter);
        }
    }
    #endregion

}
