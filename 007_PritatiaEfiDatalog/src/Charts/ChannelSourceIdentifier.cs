/*
 * Identifies a datalog source by product, serial, firmware major and minor, record id and index.
 * Equality covers all six fields, and the hash is computed once and cached. It round-trips through
 * a fixed 16-byte layout: WriteBytes and GetBytes produce it, and the byte-array constructor reads
 * it back at the same offsets.
 */
using System;
using System.IO;

namespace Pritatia.Efi.Datalog.Charts
{
    public class ChannelSourceIdentifier : IEquatable<ChannelSourceIdentifier>
    {
        /// <summary>
        /// Index values for the primary source and up to four comparison sources. CompareMaxIndices
        /// is the count of these slots, 5.
        /// </summary>
        public const int PrimarySourceIndex = 0;
        public const int Compare1SourceIndex = 1;
        public const int Compare2SourceIndex = 2;
        public const int Compare3SourceIndex = 3;
        public const int Compare4SourceIndex = 4;
        public const int CompareMaxIndices = 5;

        private bool _hashed;
        private int _hash;
        public ChannelSourceIdentifier(Efi.Sdk.Products product) : this(product, (SerialNumber)0ul) {
        }

        public ChannelSourceIdentifier(Efi.Sdk.Products product, SerialNumber serial) {
            Product = product;
            Serial = serial;
        }

        public ChannelSourceIdentifier(ChannelSourceIdentifier other) {
            RecordId = other.RecordId;
            Major = other.Major;
            Minor = other.Minor;
            Product = other.Product;
            Serial = other.Serial;
            Index = other.Index;
        }

        /// <summary>
        /// Firmware major and minor are cast to byte, so only their low eight bits are stored; a
        /// minor of 260 would be kept as 4.
        /// </summary>
        public ChannelSourceIdentifier(Efi.Sdk.Products product, FirmwareVersion version, SerialNumber serial,
            ushort logid, short index)
            : this(product, serial) {
            Major = (byte)version.Major;
            Minor = (byte)version.Minor;
            RecordId = logid;
            Index = index;
        }

        public override bool Equals(object obj) {
            var c = false;
            var o = obj as ChannelSourceIdentifier;
            if (o != null) {
                c = Equals(o);
            }
            return c;
        }

        public bool Equals(ChannelSourceIdentifier other) {
            if (other == null) {
                return false;
            }

            return RecordId == other.RecordId
                && Major == other.Major
                && Minor == other.Minor
                && Product == other.Product
                && Serial == other.Serial
                && Index == other.Index;
        }

        public override int GetHashCode() {
            if (!_hashed) {
                // Packs RecordId into the upper 16 bits and Index into the lower ones before
                // XORing the rest in. A negative Index sign-extends as a short and fills the upper
                // bits too. Only fields that Equals compares are used, so equal instances hash
                // alike.
                _hash = (RecordId << 16) | Index;
                _hash ^= Serial.GetHashCode();
                _hash ^= (int)Product;
                _hash ^= (Major << 8) | Minor;
                _hashed = true;
            }
            return _hash;
        }

        public Efi.Sdk.Products Product { get; }

        public SerialNumber Serial { get; }

        public byte Major { get; }

        public byte Minor { get; }

        public ushort RecordId { get; }

        public short Index { get; }

        public override string ToString() {
            return string.Format("{0}-{1}-{2}-{3}", Product, Serial, RecordId, Index);
        }

        /// <summary>
        /// Allocates exactly the 16 bytes that WriteBytes fills.
        /// </summary>
        public byte[] GetBytes() {
            var bytes = new byte[16];
            WriteBytes(bytes, 0);
            return bytes;
        }

        /// <summary>
        /// BinaryWriter writes little-endian: product takes 2 bytes at 0, serial 8 at 2, record id
        /// 2 at 10, major at 12, minor at 13 and index 2 at 14. The buffer needs 16 bytes from
        /// offset, or the MemoryStream constructor throws.
        /// </summary>
        public void WriteBytes(byte[] buffer, int offset) {
            var w = new BinaryWriter(new MemoryStream(buffer, offset, 16));
            w.Write((short)Product);
            w.Write((ulong)Serial);
            w.Write(RecordId);
            w.Write(Major);
            w.Write(Minor);
            w.Write(Index);
        }

        /// <summary>
        /// Reads the WriteBytes layout from index 0, so the array needs at least 16 bytes. The
        /// chained constructor only sets defaults, which are then overwritten. Product is decoded
        /// through PritatiaBitConverter.ToProduct rather than a plain cast.
        /// </summary>
        public ChannelSourceIdentifier(byte[] bytes) : this(Sdk.Products.Unknown) {
            Product = PritatiaBitConverter.ToProduct(BitConverter.ToUInt16(bytes, 0));
            Serial = (SerialNumber)BitConverter.ToUInt64(bytes, 2);
            RecordId = BitConverter.ToUInt16(bytes, 10);
            Major = bytes[12];
            Minor = bytes[13];
            Index = BitConverter.ToInt16(bytes, 14);
        }
    }
}
