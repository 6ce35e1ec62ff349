/*
 * Identifies a product together with a firmware version. Equals, the == and != operators and the
 * hash code all compare both parts. The parameterless constructor gives the Invalid product with
 * FirmwareVersion.Invalid.
 */
using System;

namespace Pritatia.Efi
{
    public class TargetProduct
    {
        public TargetProduct() : this( Sdk.Products.Invalid, FirmwareVersion.Invalid )
        {
            // Required for SystemObject Find-Create-Insert-Read-Update
        }

        public TargetProduct( Sdk.Products product ) : this( product, FirmwareVersion.Invalid )
        {
        }

        public TargetProduct( Sdk.Products product, FirmwareVersion fwversion )
        {
            Product = product;
            Version = fwversion;
        }

        /// <summary>
        /// Product and Version are get-only, so an instance's hash stays fixed for its whole life.
        /// </summary>
        public Sdk.Products Product { get; }

        public FirmwareVersion Version { get; }


        public override string ToString()
        {
            return Product.ToString() + '.' + Version.ToString();
        }

        public override int GetHashCode()
        {
            // Hashes the pair through a Tuple, so objects that are equal under Equals get the same
            // hash.
            return new Tuple<Sdk.Products, FirmwareVersion>( Product, Version ).GetHashCode();
        }

        public override bool Equals( object obj )
        {
            if( obj is TargetProduct rhs )
            {
                return this.Product == rhs.Product && this.Version == rhs.Version;
            }
            return false;
        }

        public static bool operator !=( TargetProduct lhs, TargetProduct rhs )
        {
            // Two non-null operands are compared by their fields. Otherwise reference identity
            // decides, so two nulls are equal and null is never equal to an instance.
            if( lhs is not null && rhs is not null )
            {
                return lhs.Product != rhs.Product || lhs.Version != rhs.Version;
            }

            return !Object.ReferenceEquals( lhs, rhs );
        }

        public static bool operator ==( TargetProduct lhs, TargetProduct rhs )
        {
            if ( lhs is not null && rhs is not null )
            {
                return lhs.Product == rhs.Product && lhs.Version == rhs.Version;
            }

            return Object.ReferenceEquals( lhs, rhs );
        }
    }
}
