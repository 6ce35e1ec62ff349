/*
 * Maps a product-instances row to a product and serial pair with an Id derived from both, plus
 * optional name and notes.
 */
using Pritatia.Efi.Sdk;

using Pritatia.Efi.Database;

namespace Pritatia.Efi.Hardware
{
    public class UserProductInstance : IDbSingleTableObjectMapping
    {
        public const string TableSource = "tblProductInstances";
        public string Table => TableSource;
        /// <summary>
        /// Leaves Id Empty and Product Unset; Serial, Name and Notes keep their defaults until
        /// assigned.
        /// </summary>
        public UserProductInstance()
        {
            Id = PritatiaUUID.Empty;
            Product = Products.Unset;
        }

        [DbInsertOnlyField(true)]
        [DbFieldName("uuid")]
        public PritatiaUUID Id { get; set; }
        [DbInsertOnlyField(true)]
        [DbFieldName("product_id")]
        public Products Product { get; set; }
        [DbInsertOnlyField(true)]
        [DbFieldName("serial")]
        public SerialNumber Serial { get; set; }
        public UserProductInstance(Products product, ulong serial, string name)
        {
            Name = name;
            Product = product;
            Serial = (SerialNumber)serial;
            // Id is built by PritatiaUUID.Make from the same product and serial stored above.
            Id = PritatiaUUID.Make(product, (SerialNumber)serial);
        }

        /// <summary>
        /// Delegates with a null name, so ToString prints nothing before the colon.
        /// </summary>
        public UserProductInstance(Products product, SerialNumber serial) : this(product, serial, null)
        {
        }

        [DbFieldName("name")]
        public string Name { get; set; }

        [DbFieldName("notes")]
        public string Notes { get; set; }

        public override string ToString()
        {
            return $"{Name}:{Product}-{Serial}";
        }
    }

    /// <summary>
    /// Stands for a controller of a known product whose instance row is missing.
    /// </summary>
    public class UnknownController : UserProductInstance
    {
        /// <summary>
        /// The parameterless base constructor runs first, so Id stays Empty and only Product
        /// changes.
        /// </summary>
        public UnknownController(Products product)
        {
            Product = product;
        }
    }
}
