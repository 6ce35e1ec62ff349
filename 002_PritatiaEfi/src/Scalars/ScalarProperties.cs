/*
 * Maps a parameter's display settings, its units and numeric format, to a row of
 * tblScalarProperties. Attributes name each column and tie the units and format to string ids.
 */
using Pritatia.Efi.Database;
using Pritatia.Efi.Sdk;
using Pritatia.Efi.Scalars;

namespace Pritatia.Efi.Scalars
{
    public class ScalarProperties : IDbSingleTableObjectMapping
    {
        public ScalarProperties()
        {
        }

        public ScalarProperties( Parameters parameterId )
        {
            Parameter = parameterId;
        }

        public ScalarProperties( Parameters parameterId, ScalarUnits units, string format)
        {
            Parameter = parameterId;
            Units = units;
            Format = format;
        }

        /// <summary>
        /// This column is insert-only, which sets it apart from the editable units and format
        /// columns.
        /// </summary>
        [DbInsertOnlyField(true)]
        [DbFieldName("parameter_Id")]
        public Parameters Parameter { get; set; }

        /// <summary>
        /// Units is nullable, so a row can leave it unset, and ToString then shows an empty slot,
        /// as in "P: , F2".
        /// </summary>
        [PritatiaString( StringIds.Units )]
        [DbFieldName( "units" )]
        public ScalarUnits? Units { get; set; }

        [PritatiaString( StringIds.Format )]
        [DbFieldName( "format" )]
        public string Format { get; set; }

        public string Table
        {
            get
            {
                return "tblScalarProperties";
            }
        }

        public override string ToString()
        {
            return $"{Parameter}: {Units}, {Format}";
        }
    }
}
