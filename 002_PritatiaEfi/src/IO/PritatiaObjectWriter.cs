using System;
using System.Buffers.Binary;
using System.IO;
using System.Numerics;
using Pritatia.Efi.Objects;

namespace Pritatia.Efi.IO
{
    /// <summary>
    /// Writes system objects as containers: a 12-byte header (UInt32 object id; UInt32 holding the
    /// container version in its low byte and the container flags above it; UInt32 payload length),
    /// the payload, and, when the Hash flag is set, the 20-byte hash of the payload.
    /// </summary>
    public class PritatiaObjectWriter : CoreTypeWriter
    {
        public PritatiaObjectWriter(Stream output, PlatformTarget target) : this(output, PritatiaObjectContainerFlags.None, target)
        {
        }

        public PritatiaObjectWriter(Stream output, PritatiaObjectContainerFlags flags, PlatformTarget target = PlatformTarget.Host) : base(output, target)
        {
            Flags = flags;
        }

        public PritatiaObjectContainerFlags Flags { get; }

        /// <summary>
        /// Type of the object written last.
        /// </summary>
        public SystemObjectId LastType { get; private set; }

        /// <summary>
        /// Writes the object and returns the hash of its payload.
        /// </summary>
        public byte[] Write(PritatiaSystemObject obj)
        {
            return WriteObject(obj.Type, Payload(obj));
        }

        /// <summary>
        /// Writes the object followed by a string table of its PritatiaString properties; hands back
        /// the table's payload and returns the object's hash.
        /// </summary>
        public byte[] WriteWithStrings(PritatiaSystemObject obj, out byte[] strings)
        {
            var hash = Write(obj);
            strings = Payload(new StringTable(StringTableTypes.PritatiaStrings, obj));
            WriteObject(SystemObjectId.StringTableOid, strings);
            return hash;
        }

        /// <summary>
        /// Copies one container from the source, rewriting its header in this writer's byte order
        /// and flags; returns the hash of its payload.
        /// </summary>
        public byte[] CopyIn(Stream source, PlatformTarget sourcePlatform)
        {
            var reader = new EndianessReader(source, sourcePlatform);
            var len = PritatiaObjectReader.QueueNext(reader, out _, out var objId, out _, out _);
            return WriteObject((SystemObjectId)objId, reader.ReadBytes((int)len));
        }

        private byte[] WriteObject(SystemObjectId type, byte[] payload)
        {
            Flush();
            WriteHeader(type, Flags, (uint)payload.Length, BaseStream, TargetPlatform);
            var hash = ComputeHash(payload);
            BaseStream.Write(payload, 0, payload.Length);
            if (Flags.HasFlag(PritatiaObjectContainerFlags.Hash))
            {
                BaseStream.Write(hash, 0, hash.Length);
            }
            LastType = type;
            return hash;
        }

        public static void WriteHeader(SystemObjectId type, PritatiaObjectContainerFlags flags, uint length, Stream output, PlatformTarget target)
        {
            var writer = new EndianessWriter(output, target);
            writer.Write((uint)type);
            writer.Write(PritatiaSystemObject.NextGenObjectContainerVersion | ((uint)flags << 8));
            writer.Write(length);
        }

        public static PritatiaHash GetHash(PritatiaSystemObject obj)
        {
            return new PritatiaHash(ComputeHash(Payload(obj)));
        }

        private static byte[] Payload(PritatiaSystemObject obj)
        {
            var ms = new MemoryStream();
            obj.Serialize(ms);
            return ms.ToArray();
        }

        /// <summary>
        /// The 20-byte SHA-0 of the data (PritatiaHash): SHA-1 without the rotate in the message
        /// schedule.
        /// </summary>
        internal static byte[] ComputeHash(byte[] data)
        {
            uint[] h = { 0x67452301, 0xEFCDAB89, 0x98BADCFE, 0x10325476, 0xC3D2E1F0 };
            var msg = new byte[((data.Length + 8) / 64 + 1) * 64];
            data.CopyTo(msg, 0);
            msg[data.Length] = 0x80;
            BinaryPrimitives.WriteInt64BigEndian(msg.AsSpan(msg.Length - 8), data.Length * 8L);
            var w = new uint[80];
            for (int block = 0; block < msg.Length; block += 64)
            {
                for (int t = 0; t < 80; t++)
                {
                    w[t] = t < 16 ? BinaryPrimitives.ReadUInt32BigEndian(msg.AsSpan(block + 4 * t)) : w[t - 3] ^ w[t - 8] ^ w[t - 14] ^ w[t - 16];
                }
                uint a = h[0], b = h[1], c = h[2], d = h[3], e = h[4];
                for (int t = 0; t < 80; t++)
                {
                    uint f = t < 20 ? (b & c) | (~b & d) : t < 40 ? b ^ c ^ d : t < 60 ? (b & c) | (b & d) | (c & d) : b ^ c ^ d;
                    uint k = t < 20 ? 0x5A827999u : t < 40 ? 0x6ED9EBA1u : t < 60 ? 0x8F1BBCDCu : 0xCA62C1D6u;
                    uint temp = BitOperations.RotateLeft(a, 5) + f + e + k + w[t];
                    e = d; d = c; c = BitOperations.RotateLeft(b, 30); b = a; a = temp;
                }
                h[0] += a; h[1] += b; h[2] += c; h[3] += d; h[4] += e;
            }
            var hash = new byte[PritatiaHash.SizeBytes];
            for (int i = 0; i < 5; i++)
            {
                BinaryPrimitives.WriteUInt32BigEndian(hash.AsSpan(4 * i), h[i]);
            }
            return hash;
        }
    }
}
