/*
 * Wraps a Guid as a 16-byte id whose all-zero value is written and parsed as the text "0". Make
 * packs a 64-bit serial number and a 16-bit product code at fixed byte offsets and stamps a
 * version nibble in byte 7, which TryGetProductInfo checks before reading those offsets back.
 * Equality, hashing and the == operator all compare the wrapped Guid.
 */
using System;
using System.Buffers.Binary;
using System.Text;

namespace Pritatia.Efi
{
    public class PritatiaUUID : IEquatable<PritatiaUUID>
    {
        public const int Size = 16;

        protected Guid _id;
        public const int Length = 16; // bytes
        public const int UUIDByteCount = Length;

        public const byte PritatiaUUIDVersion = 3; // MD5
        public const byte RFCTypeUUIDVarient = 0x4; // b010, Leach-Slazman

        /// <summary>
        /// Shared all-zero id, which ToString prints as "0"; the string constructor given "0" and
        /// the byte constructor given an empty array both produce an equal value.
        /// </summary>
        public static readonly PritatiaUUID Empty = new PritatiaUUID(Guid.Empty);

        public static bool IsNullOrEmpty(PritatiaUUID uuid)
        {
            return uuid == null || Empty.Equals(uuid);
        }

        public static bool TryParse(string id, out PritatiaUUID validUuid)
        {
            validUuid = Empty;

            if (string.IsNullOrEmpty(id))
            {
                return false;
            }
            
            Guid nativeGuid;
            if(Guid.TryParse(id, out nativeGuid))
            {
                validUuid = new PritatiaUUID(nativeGuid);
                return true;
            }

            // Guid.TryParse rejects "0", so the text ToString writes for Empty is accepted here
            // with validUuid left as Empty; any other unparsable text returns false.
            return id.Length == 1 && id == "0";
        }


        public PritatiaUUID() : this(Guid.Empty)
        {
        }

        public static PritatiaUUID New()
        {
            return new PritatiaUUID(Guid.NewGuid());
        }

        public PritatiaUUID(string id)
        {
            if (!string.IsNullOrEmpty(id) && id == "0")
            {
                // Empty reaches the Guid field through the implicit operator below; any other text
                // goes to Guid.Parse, which throws on bad input.
                _id = Empty;
            }
            else
            {
                _id = Guid.Parse(id);
            }
        }

        public PritatiaUUID(PritatiaUUID id)
        {
            _id = new Guid(id._id.ToByteArray());
        }

        public int Version
        {
            get
            {
                return GetVersion(_id.ToByteArray());
            }
        }

        private static int GetVersion(byte[] buffer)
        {
            // The version is the high nibble of byte 7 of the Guid byte array; for an id from Make
            // that byte is 0x30, giving 3.
            return buffer[7] >> 4;
        }

        public static PritatiaUUID Make(Pritatia.Efi.Sdk.Products product, SerialNumber serial)
        {
            if (product == Pritatia.Efi.Sdk.Products.Invalid ||
                product == Pritatia.Efi.Sdk.Products.Invalid32)
            {
                return Empty;
            }

            // Bytes 0-3 hold the low 32 bits of the serial, 10-11 the product and 12-15 the high
            // 32 bits, while bytes 4-6 and 9 stay zero. BitConverter follows machine byte order,
            // so serial 0x0000000500000007 on a little-endian machine gives bytes 0-3 as 07 00 00
            // 00 and 12-15 as 05 00 00 00.
            byte[] id = new byte[16];
            Int32 hi = (Int32)(serial & 0x00000000FFFFFFFF);
            Int32 lo = (Int32)(serial >> 32 & 0x00000000FFFFFFFF);

            id[7] = PritatiaUUIDVersion << 4;
            id[8] = RFCTypeUUIDVarient << 4;

            // low dword
            Array.Copy(BitConverter.GetBytes(hi), 0, id, 0, 4);

            // bytes [4:6] were zero & reserved

            // add the product code
            Array.Copy(BitConverter.GetBytes((UInt16)product), 0, id, 10, 2);

            // remaining bits above the low dword and below the high nibble of the second word
            Array.Copy(BitConverter.GetBytes(lo), 0, id, 12, 4);

            // Guid(byte[]) and ToByteArray use the same byte order, so TryGetProductInfo finds
            // each field at the offset written here.
            return new PritatiaUUID(id);
        }

        public PritatiaUUID(byte[] b)
        {
            if (b == null || b.Length == 0)
            {
                _id = Empty;
            }
            else
            {
                _id = new Guid(b);
            }
        }

        public bool TryGetProductInfo(out Pritatia.Efi.Sdk.Products product, out SerialNumber serial)
        {
            product = Sdk.Products.Invalid;
            serial = 0;

            byte[] id = _id.ToByteArray();
            if (GetVersion(id) == PritatiaUUIDVersion)
            {
                Int32 hi = BitConverter.ToInt32(id, 0);
                Int32 lo = BitConverter.ToInt32(id, 12);
                // Each half is cast to UInt32 before widening so a negative Int32 does not
                // sign-extend; hi of 0x80000000 would otherwise set bits 32-63 to ones.
                serial = ((UInt64)(UInt32)lo << 32) | (UInt64)(UInt32)hi;

                product = (Sdk.Products)PritatiaBitConverter.ToProduct(BitConverter.ToUInt16(id, 10));
                return true;
            }

            return false;
        }

        public PritatiaUUID(Guid id)
        {
            _id = id;
        }

        public override string ToString()
        {
            // The overloaded == compares Guid values, so any all-zero id prints as "0".
            if (this == Empty)
            {
                return "0";
            }

            return _id.ToString("N");
        }

        public string ToString(bool shortForm)
        {
            if (this == Empty)
            {
                return "0";
            }

            string str = _id.ToString("N");
            if (shortForm)
            {
                str = str.Substring(0, 7);
            }
            return str;
        }

        public byte[] ToByteArray()
        {
            return _id.ToByteArray();
        }

        public override bool Equals(object obj)
        {
            var uuid = obj as PritatiaUUID;
            if (uuid != null)
            {
                return Equals(uuid);
            }
            // An argument that is not a PritatiaUUID, such as a boxed Guid, is compared with the
            // wrapped Guid, so a plain Guid of the same value counts as equal.
            return _id.Equals(obj);
        }

        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }

        public bool Equals(PritatiaUUID other)
        {
            if (other == null)
            {
                return false;
            }
            return _id.Equals(other._id);
        }

        public static implicit operator Guid(PritatiaUUID id)
        {
            return id._id;
        }

        public static bool operator ==(PritatiaUUID lhs, PritatiaUUID rhs)
        {
            // Casting to object stops the null checks from recursing into this operator; when
            // either side is null, object.Equals is true only if both are.
            if ((object)lhs != null && (object)rhs != null)
            {
                return lhs._id.Equals(rhs._id);
            }
            // null == null
            return object.Equals(lhs, rhs);
        }

        public static bool operator !=(PritatiaUUID lhs, PritatiaUUID rhs)
        {
            return !(lhs == rhs);
        }

    }
}
