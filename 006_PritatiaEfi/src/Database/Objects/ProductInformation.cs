/*
 * Maps a row of tblProducts to a product id, name, description and URI. ToString returns only the
 * name.
 */
using Pritatia.Efi.Sdk;
using System;

namespace Pritatia.Efi.Database.Objects
{
    public class ProductInformation : IDbSingleTableObjectMapping
    {
        #region Constants
        public const string TableSource = "tblProducts";
        #endregion
        #region IDbObject
        public string Table => TableSource;
        #endregion
        #region Serialization
        /// <summary>
        /// Marked with DbInsertOnlyField, and its setter is internal, so code outside the assembly
        /// cannot change it.
        /// </summary>
        [DbInsertOnlyField(true)]
        [DbFieldName("id")]
        public Products Id { get; internal set; }

        [DbFieldName("name")]
        public string Name { get; set; }

        [DbFieldName("description")]
        public string Description { get; set; }

        [DbFieldName("uri")]
        public Uri Uri { get; set; }
        #endregion
        public override string ToString()
        {
            return Name;
        }
    }
}
