/*
 * Keeps a map from 32-bit keys to 20-byte hashes and reads or writes it in a fixed layout. The
 * layout is one version byte, one count byte and two filler bytes, then a 4-byte key and 20 hash
 * bytes for each entry. Deserialize rejects any version other than HashCollectionVersion and
 * leaves out entries whose key is zero.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Objects
{
    public class PritatiaHashCollection : PritatiaSystemObject
    {
        public static byte HashCollectionVersion = 1;

        public PritatiaHashCollection() : base(SystemObjectId.PritatiaHashCollectionOid)
        {

        }

        Dictionary<UInt32, byte[]> _hashes;

        public override void Deserialize(Stream input)
        {
            BinaryReader reader = new BinaryReader(input);
            int version = (byte)input.ReadByte();
            if ( version != HashCollectionVersion)
            {
                throw new PritatiaObjectDeserializationException("Unsupported Version:" + version.ToString() + "!=" + HashCollectionVersion.ToString());
            }

            // The count is one byte, so at most 255 entries can be described, and Serialize's byte
            // cast wraps larger counts.
            int count = (byte)input.ReadByte();
            _hashes = new Dictionary<UInt32, byte[]>(count );
            reader.ReadUInt16(); // skip filler
            for (int i = 0; i < count; i++ )
            {
                UInt32 key = reader.ReadUInt32();
                byte[] array = new byte[20];
                input.Read(array, 0, array.Length);

                // A zero-key entry is still read from the stream, which keeps the next entries
                // aligned, but it is not stored.
                if (key != 0)
                {
                    _hashes.Add(key, array);
                }
            }
        }
        public override void Serialize(Stream output)
        {
            BinaryWriter writer = new BinaryWriter(output);

            output.WriteByte(HashCollectionVersion);
            output.WriteByte((byte)_hashes.Count);
            writer.Write((UInt16)0); // filler bytes.

            foreach (var kv in _hashes)
            {
                writer.Write(kv.Key);
                // Each array is written as it is, so it must be 20 bytes long for Deserialize to
                // read the layout back.
                writer.Write(kv.Value);
            }
        }
    }
}
