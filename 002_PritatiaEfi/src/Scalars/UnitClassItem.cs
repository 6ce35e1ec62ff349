/*
 * Maps a scalar type row of tblScalarTypes. It shows as its description, or as the type name when
 * the description is empty.
 */
using System;

using Pritatia.Efi.Database;
using Pritatia.Efi.Sdk;
using Pritatia.Efi.Scalars;

namespace Pritatia.Efi.Scalars
{
    public class UnitClassItem : IDbSingleTableObjectMapping
    {

        [DbInsertOnlyField(true)]
        [DbFieldName("id")]
        public ScalarTypes Type
        { get; set; }

        [DbFieldName("description")]
        public string Description { get; set; }

        /// <summary>
        /// The precision is kept as text exactly as stored in the column.
        /// </summary>
        [DbFieldName("precision")]
        public String Precision { get; set; }

        public string Table
        {
            get
            {
                return "tblScalarTypes";
            }
        }

        public override string ToString()
        {
            if ( !String.IsNullOrEmpty(Description) )
            {
                return Description;
            }

            return Type.ToString();
        }
    }
}
