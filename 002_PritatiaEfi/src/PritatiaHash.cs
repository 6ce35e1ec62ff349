using System;

namespace Pritatia.Efi
{
    /// <summary>
    /// Pritatia Hash's are 20 byte (160bit) SHA, known as SHA-0 or SHA0. We do not store all 160 bits.
    /// Pritatia only uses the highest 56 bits to save space.
    /// </summary>
    public class PritatiaHash : IEquatable<PritatiaHash>
    {
        /// <summary>
        /// Starts as all-zero bytes of full SHA-0 length.
        /// </summary>
        public PritatiaHash()
        {
            HashBytes = new byte[SizeBytes];
        }

        public PritatiaHash(byte[] hash) : this()
        {
            // Null or any length other than 20 throws; the bytes are copied, so later changes to
            // the array do not affect this hash.
            if (hash != null && hash.Length == SizeBytes)
            {
                hash.CopyTo(HashBytes, 0);
            }
            else
            {
                throw new Exception($"Invalid hash size {hash?.Length}");
            }
        }

        public PritatiaHash(string strHash)
        {
            // Needs exactly 40 hex characters; a null string throws from Length.
            HashBytes = From(strHash);
        }

        public const int SizeBytes = 20;

        #region operators
        /// <summary>
        /// Returns the internal array itself, so writes to it change this hash and its hash code.
        /// </summary>
        public static implicit operator byte[] (PritatiaHash hash) { return hash.HashBytes; }
        #endregion

        public byte[] HashBytes { get; }

        #region tostring
        public override string ToString()
        {
            return ToString(HashBytes);
        }

        public string ToString(bool shortForm)
        {
            // Return only the first 56 bits as Pritatia does.
            if (shortForm)
            {
                // First 7 bytes, 56 bits, as 14 hex characters.
                return BitConverter.ToString(HashBytes, 0, 7).Replace("-", "");
            }
            return ToString(HashBytes);
        }
#endregion

        public static byte[] From(string hexHash)
        {
            var hexbytes = new byte[SizeBytes];
            // Two hex digits per byte, so 40 characters.
            if (hexHash.Length != SizeBytes * 2)
            {
                throw new PritatiaSystemException(Sdk.Errors.SysInvalidHashSize, $"Invalid hash string:" + hexHash);
            }
            for (var i = 0; i < SizeBytes; i++)
            {
                hexbytes[i] = Convert.ToByte(hexHash.Substring(i * 2, 2), 16);
            }
            return hexbytes;
        }

        public static string ToString(byte[] hash)
        {
            byte[] myhash = hash;
            if (hash == null)
            {
                // A null array prints as 40 zeros rather than throwing.
                myhash = new byte[SizeBytes];
            }
            return BitConverter.ToString(myhash).Replace("-", "");
        }

#region IEquatable
        public override int GetHashCode()
        {
            // Uses the first 4 bytes, so it changes if HashBytes is modified after the hash is
            // stored in a set or dictionary.
            return BitConverter.ToInt32(HashBytes, 0);
        }

        public override bool Equals(object obj)
        {
            return obj is PritatiaHash other && this.Equals(other);
        }

        public bool Equals(PritatiaHash other)
        {
            if (other != null)
            {
                for (int i = 0; i < SizeBytes; i++)
                {
                    if (HashBytes[i] != other.HashBytes[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public static bool operator ==(PritatiaHash? lhs, PritatiaHash? rhs)
        {
            // check for same object or both null
            if (ReferenceEquals(lhs, rhs)) { return true; }

            // if left-hand side is null but right-hand side is not, use right hand side Equals method since it is overriden
            if (lhs is null) { return rhs is not null && ((PritatiaHash)rhs).Equals(lhs); }

            // if we've gotten to this point, left-hand side is not null so we can use its Equals method (overriden)
            // this handles when right-hand side is null or not
            return ((PritatiaHash)lhs).Equals(rhs);
        }

        public static bool operator !=(PritatiaHash? lhs, PritatiaHash? rhs)
        {
            // check for same object or both null
            if (ReferenceEquals(lhs, rhs)) { return false; }

            // if left-hand side is null but right-hand side is not, use right hand side Equals method since it is overriden
            if (lhs is null) { return rhs is null || !((PritatiaHash)rhs).Equals(lhs); }

            // if we've gotten to this point, left-hand side is not null so we can use its Equals method (overriden)
            // this handles when right-hand side is null or not
            return !((PritatiaHash)lhs).Equals(rhs);
        }
#endregion

    }
}
