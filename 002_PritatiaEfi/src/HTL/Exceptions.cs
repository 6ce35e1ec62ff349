using System;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.HTL
{

    /// <summary>
    /// HTL failed checksum exception.
    /// </summary>
    public class HTLFailedChecksumException : PritatiaTranslationLayerException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Pritatia.Efi.HTL.HTLFailedChecksumException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        public HTLFailedChecksumException(string message) : base(Errors.HtlFailedChkSum, message)
        {
        }
    }

    /// <summary>
    /// A Pritatia translation table could not be located for the given product and version.
    /// </summary>
    public class PritatiaTranslationTableNotFound : PritatiaTranslationLayerException
    {
        /// <summary>
        /// Requested product
        /// </summary>
        /// <value>The product.</value>
        public Products Product { get; set; }
        /// <summary>
        /// Requested HTT version.
        /// </summary>
        /// <value>The HTT version.</value>
        public System.Version HTTVersion { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Pritatia.Efi.HTL.PritatiaTranslationTableNotFound"/> class.
        /// </summary>
        public PritatiaTranslationTableNotFound(Products product, System.Version httVersion, string message) : base(Errors.HtlHttDoesNotExist, message)
        {
            Product = product;
            HTTVersion = httVersion;
        }
    }

    public class NoTranslationException : PritatiaTranslationLayerException
    {
        public NoTranslationException(uint param, string msg) : base(Errors.HtlNoTranslation, msg)
        {
            Parameter = param;
        }
        public uint Parameter { get; set; }
    }

}


namespace Pritatia.Efi.HTL
{
    public class HTTVersion : IEquatable<HTTVersion>
    {
        /// <summary>
        /// Version 0 marks a development table that is found by hash rather than by version.
        /// </summary>
        public const ushort Development = 0;
        protected ushort _httVersion;

        public HTTVersion(ushort httVersion) { _httVersion = httVersion; }

        public bool Equals(HTTVersion? other)
        {

            // If parameter is null, return false.
            if (Object.ReferenceEquals(other, null))
            {
                return false;
            }

            // Optimization for a common success case.
            if (Object.ReferenceEquals(this, other))
            {
                return true;
            }

            return this._httVersion == other._httVersion;
        }

        public override bool Equals(object? obj)
        {
            HTTVersion? o = obj as HTTVersion;
            return o != null && Equals(o);
        }

        public override int GetHashCode()
        {
            return _httVersion.GetHashCode();
        }

        public override string ToString()
        {
            return _httVersion.ToString();
        }

        public static implicit operator Version(HTTVersion v)
        {
            // Maps to Version(v, 0, 0, 0), which matches how DefaultTranslationProvider compares
            // only the major number.
            return new Version(v._httVersion, 0, 0, 0);
        }

        // We need and explicit cast here, because the casting to HTTVersion and back to ushort
        // has risks.  When you cast a ushort to an int, it may change the representation.  By
        // using an HTTVersion type, we're stating that "types matter"
        public static explicit operator ushort(HTTVersion v)
        {
            return v._httVersion;
        }
        public static explicit operator HTTVersion(ushort v)
        {
            return new HTTVersion(v);
        }
    }
}
