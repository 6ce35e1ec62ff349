/*
 * Identifies the source of a record's channels by product, serial, record id, firmware major and
 * minor, and relative index, and packs these into a fixed 16-byte form. Equality compares all six
 * values. The hash is built from the same six, computed once and cached, which holds because every
 * property is get-only and set only in constructors. GetBytes and WriteBytes write the layout that
 * the byte-array constructor reads back.
 */
using System;
using System.IO;

using Pritatia.Efi.Cnl;

using Products  = Pritatia.Efi.Sdk.Products;
namespace Pritatia.Efi.Datalog
{
    /// <summary>
    /// Record Source Identifier
    ///////////////////////////////////////////////////////////////////////
    ///  Field                   Type(Size)          Description
    ///  Device Type             short(2)            HGM, HFC, HPM, HVV, HDD, HGW(1,2,3,4,5,6)
    ///  Device Serial Number    unsigned long(8)    0-2^64
    ///  Record Type             unsigned short(2)   See BaseRecord
    ///  Firmware Major          byte                firmware major version (4.xxxx)
    ///  Firmware Minor          byte                firmware minor version (x.xxxx)
    ///  Relative Index          short(2)            Relative Index within record
    ///
    ///////////////////////////////////////////////////////////////////////////////
    /// </summary>
    public class DatalogChannelSourceIdentifier
        : IEquatable<DatalogChannelSourceIdentifier>
    {
        /// <summary>
        /// Index slots: the primary source at 0 and four compare sources at 1 to 4;
        /// CompareMaxIndices is their count.
        /// </summary>
        public const int PrimarySourceIndex      = 0;
        public const int Compare1SourceIndex     = 1; 
        public const int Compare2SourceIndex     = 2; 
        public const int Compare3SourceIndex     = 3; 
        public const int Compare4SourceIndex     = 4; 
        public const int CompareMaxIndices      = 5;

        /// <summary>
        /// Cache for GetHashCode; _hashed tells whether _hash has been computed yet.
        /// </summary>
        private bool        _hashed     = false;
        private int         _hash       = 0;

        /// <summary>
        /// Chains with serial 0; record id, firmware and index stay 0.
        /// </summary>
        public DatalogChannelSourceIdentifier(Products product)
        :this(product, (SerialNumber)0ul)
        {
        }
        public DatalogChannelSourceIdentifier(Products product, SerialNumber serial)
        {
            Product = product;
            Serial = serial;
        }
        /// <summary>
        /// Copies all six values; the hash cache is not copied and is rebuilt on first use.
        /// </summary>
        public DatalogChannelSourceIdentifier(DatalogChannelSourceIdentifier other)
        {
            RecordId    = other.RecordId;
            Major       = other.Major;
            Minor       = other.Minor;
            Product     = other.Product;
            Serial      = other.Serial;
            Index       = other.Index;
        }
        public DatalogChannelSourceIdentifier(Products product, FirmwareVersion version, SerialNumber serial, ushort logid, short index)
        :this(product, serial)
        {
            // Both version parts are cast to byte to fit the packed layout.
            Major       = (byte)version.Major;
            Minor       = (byte)version.Minor;
            RecordId    = logid;
            Index       = index;
        }

        public override bool Equals(object? obj)
        {
            bool retVal = false;
            var o = obj as DatalogChannelSourceIdentifier;
            if(o != null)
            {
                retVal = Equals(o);
            }

            return retVal;
        }

        public bool Equals(DatalogChannelSourceIdentifier? other)
        {
            if(other == null) return false;

            return
            (
                   RecordId == other.RecordId
                && Major    == other.Major
                && Minor    == other.Minor
                && Product  == other.Product
                && Serial   == other.Serial
                && Index    == other.Index
            );
        }

        public override int GetHashCode()
        {
            if(!_hashed)
            {
                // RecordId fills the upper 16 bits and Index the lower; then the serial's hash,
                // the product and the packed firmware version are XORed in. Because Equals
                // compares the same six values, equal identifiers give equal hashes.
                _hash = RecordId << 16 | Index;
                _hash ^= Serial.GetHashCode();
                _hash ^= (int)Product;
                _hash ^= (Major << 8 | Minor);
                _hashed = true;
            }
            return _hash;
        }

        public Products     Product     { get; }
        public SerialNumber Serial      { get; }

        public byte Major       { get; }
        public byte Minor       { get; }

        public ushort RecordId  { get; }
        public short Index      { get; }

        public override string ToString()
        => $"{Product}-{Serial}[{RecordId}]";

        public byte[] GetBytes()
        {
            // 16 bytes: product 2, serial 8, record id 2, major 1, minor 1, index 2.
            var retval = new byte[16];
            WriteBytes(retval, 0);

            return retval;
        }
        public void WriteBytes(byte[] buffer, int offset)
        {
            // Writes into the caller's buffer starting at offset. The stream is fixed at 16 bytes,
            // so the buffer needs 16 bytes from offset on.
            var mw = new BinaryWriter(new MemoryStream(buffer, offset, 16));
            mw.Write((short)Product);
            mw.Write((ulong)Serial);
            mw.Write(RecordId);
            mw.Write(Major);
            mw.Write(Minor);
            mw.Write(Index);
        }

        public DatalogChannelSourceIdentifier(byte[] bytes)
        :this( (Products)ushort.MaxValue)
        {
            // Offsets match WriteBytes: product at 0, serial at 2, record id at 10, major at 12,
            // minor at 13, index at 14.
            Product     = PritatiaBitConverter.ToProduct(BitConverter.ToUInt16(bytes, 0));
            Serial      = (SerialNumber)BitConverter.ToUInt64(bytes, 2);

            RecordId    = BitConverter.ToUInt16(bytes, 2 + 8);
            Major       = bytes[12];
            Minor       = bytes[13];
            Index       = BitConverter.ToInt16(bytes, 2 + 2 + 8 + 2);
        }
    }
}
