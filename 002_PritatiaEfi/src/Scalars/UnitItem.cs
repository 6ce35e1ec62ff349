/*
 * Maps a unit row of tblScalarUnits: its id, scalar type, description, display suffix and format.
 * Both constructors start Unit at ScalarUnits.Number, and Disabled has no column attribute.
 */
using System;

using Pritatia.Efi.Database;
using Pritatia.Efi.Sdk;
using Pritatia.Efi.Scalars;

namespace Pritatia.Efi.Scalars
{
    public class UnitItem : IDbSingleTableObjectMapping
    {
        /// <summary>
        /// Chains to the parameterless constructor, so Unit is already Number when Name is set.
        /// </summary>
        public UnitItem( String name ) : this()
        {
            Name = name;
        }

        public UnitItem()
        {
            Unit = ScalarUnits.Number;
        }

        [DbInsertOnlyField(true)]
        [DbFieldName("id")]
        public ScalarUnits Unit
        { get; set; }
        
        [DbFieldName("type")]
        public ScalarTypes Type
        { get; set; }

        [DbFieldName("description")]
        public string Name
        { get; set; }

        [DbFieldName("suffix")]
        public string DisplayUnits
        { get; set; }

        [DbFieldName("format")]
        public string Precision
        { get; set; }

        public bool Disabled
        { get; set; }

        public string Table
        {
            get
            {
                return "tblScalarUnits";
            }
        }
    }
}
