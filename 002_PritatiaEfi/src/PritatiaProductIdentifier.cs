using Pritatia.Efi.Objects;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi
{
    /// <summary>
    /// PritatiaUUID is 16 bytes unique identifier of the ECU Controller.
    /// </summary>
    public class PritatiaProductIdentifier : PritatiaSystemObject
    {
        public bool IsUUID { get; }
        /// <summary>
        /// Controller has only UUID. Some have been assigned Product and Serial Number information.
        /// </summary>
        /// <param name="uuid">16 byte UUID</param>
        public PritatiaProductIdentifier(byte[] uuid) : this(new PritatiaUUID(uuid))
        {

        }

        /// <summary>
        /// A UUID carrying product info gives IsUUID false; otherwise Product and Serial take
        /// whatever TryGetProductInfo output on failure.
        /// </summary>
        public PritatiaProductIdentifier(PritatiaUUID uuid) : base(SystemObjectId.ProductIdentifierOid)
        {
            // See if it is a structured UUID with product and serial number
            IsUUID = !uuid.TryGetProductInfo(out Products product, out SerialNumber serialNum);
            Product = product;
            Serial = (ulong)serialNum;
            Id = uuid;
        }

        public PritatiaProductIdentifier(Products product, ulong serial) : base(SystemObjectId.ProductIdentifierOid)
        {
            IsUUID = false;
            Product = product;
            Serial = serial;
            // Builds a UUID from product and serial so that both constructors always set Id.
            Id = PritatiaUUID.Make(product, (SerialNumber)serial);

        }

        /// <summary>16 byte UUID</summary>
        public PritatiaUUID Id { get;  }

        /// <summary>Product</summary>
        public Products Product { get;  }

        /// <summary>Serial Number</summary>
        public ulong Serial { get;  }

        public override string ToString()
        {
            // A plain UUID prints as the UUID; a structured one prints as product and serial, for
            // example "Dominator:1234".
            if (IsUUID)
            {
                return Id.ToString();
            }
            return $"{Product}:{Serial}";
        }
    }
}
