using System;
using System.Buffers.Binary;
using System.IO;

namespace Pritatia.Efi.IO
{
    /// <summary>
    /// A BinaryReader that reads multi-byte numbers in the byte order of the given platform: the
    /// module is big-endian, the host is this machine's own order.
    /// </summary>
    public class EndianessReader : BinaryReader
    {
        public EndianessReader(Stream input, PlatformTarget source) : base(input)
        {
            SourcePlatform = source;
        }

        public PlatformTarget SourcePlatform { get; protected set; }

        /// <summary>
        /// True when the source order differs from the host's.
        /// </summary>
        bool Swap => SourcePlatform == PlatformTarget.Module && BitConverter.IsLittleEndian;

        public override short ReadInt16() => Swap ? BinaryPrimitives.ReverseEndianness(base.ReadInt16()) : base.ReadInt16();
        public override ushort ReadUInt16() => Swap ? BinaryPrimitives.ReverseEndianness(base.ReadUInt16()) : base.ReadUInt16();
        public override int ReadInt32() => Swap ? BinaryPrimitives.ReverseEndianness(base.ReadInt32()) : base.ReadInt32();
        public override uint ReadUInt32() => Swap ? BinaryPrimitives.ReverseEndianness(base.ReadUInt32()) : base.ReadUInt32();
        public override long ReadInt64() => Swap ? BinaryPrimitives.ReverseEndianness(base.ReadInt64()) : base.ReadInt64();
        public override ulong ReadUInt64() => Swap ? BinaryPrimitives.ReverseEndianness(base.ReadUInt64()) : base.ReadUInt64();
        public override float ReadSingle() => Swap ? BitConverter.UInt32BitsToSingle(BinaryPrimitives.ReverseEndianness(base.ReadUInt32())) : base.ReadSingle();
        public override double ReadDouble() => Swap ? BitConverter.UInt64BitsToDouble(BinaryPrimitives.ReverseEndianness(base.ReadUInt64())) : base.ReadDouble();
    }
}
