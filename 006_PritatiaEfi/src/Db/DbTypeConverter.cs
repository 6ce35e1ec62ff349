/*
 * Sorts a core value type into the product-database class whose tables describe it. Undefined maps
 * to unclassified, the three boolean kinds to boolean, and the table type to table.
 */
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Db
{
    /// <summary>
    /// Maps a translation-table value type to the product-database class whose tables describe it.
    /// </summary>
    public static class DbTypeConverter
    {
        public static PritatiaDbValueTypes PritatiaDbClass(this CoreTypes type)
        {
            switch (type)
            {
                case CoreTypes.Undefined:
                    return PritatiaDbValueTypes.Unclassified;
                case CoreTypes.Boolean8:
                case CoreTypes.Boolean32:
                case CoreTypes.BooleanChannel:
                    return PritatiaDbValueTypes.Boolean;
                case CoreTypes.PritatiaTable:
                    return PritatiaDbValueTypes.Table;
            }

            // Every other type falls through to here, and PritatiaBitConverter.IsEnumeration
            // chooses between enumeration and scalar.
            return PritatiaBitConverter.IsEnumeration(type) ? PritatiaDbValueTypes.Enumeration : PritatiaDbValueTypes.Scalar;
        }
    }
}
