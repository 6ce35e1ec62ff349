using System;
using System.Buffers.Binary;
using System.IO;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.IO
{
    /// <summary>
    /// A BinaryWriter that writes multi-byte numbers in the byte order of the given platform: the
    /// module is big-endian, the host is this machine's own order.
    /// </summary>
    public class EndianessWriter : BinaryWriter
    {
        public EndianessWriter(Stream output, PlatformTarget target) : base(output)
        {
            TargetPlatform = target;
        }

        public PlatformTarget TargetPlatform { get; protected set; }

        /// <summary>
        /// True when the target order differs from the host's.
        /// </summary>
        bool Swap => TargetPlatform == PlatformTarget.Module && BitConverter.IsLittleEndian;

        public override void Write(short value) => base.Write(Swap ? BinaryPrimitives.ReverseEndianness(value) : value);
        public override void Write(ushort value) => base.Write(Swap ? BinaryPrimitives.ReverseEndianness(value) : value);
        public override void Write(int value) => base.Write(Swap ? BinaryPrimitives.ReverseEndianness(value) : value);
        public override void Write(uint value) => base.Write(Swap ? BinaryPrimitives.ReverseEndianness(value) : value);
        public override void Write(long value) => base.Write(Swap ? BinaryPrimitives.ReverseEndianness(value) : value);
        public override void Write(ulong value) => base.Write(Swap ? BinaryPrimitives.ReverseEndianness(value) : value);
        public override void Write(float value)
        {
            if (Swap) { base.Write(BinaryPrimitives.ReverseEndianness(BitConverter.SingleToUInt32Bits(value))); } else { base.Write(value); }
        }
        public override void Write(double value)
        {
            if (Swap) { base.Write(BinaryPrimitives.ReverseEndianness(BitConverter.DoubleToUInt64Bits(value))); } else { base.Write(value); }
        }

        /// <summary>
        /// Writes a parameter value as PritatiaBitConverter.ToPritatiaFp gives it: a fixed point
        /// value is its scaled integer, written in its type's own width; any other value is a float.
        /// </summary>
        public void Write(float value, CoreTypes type)
        {
            switch (type)
            {
                case CoreTypes.FixedPoint5_11:
                case CoreTypes.FixedPoint9_7:
                case CoreTypes.FixedPoint12_4:
                    Write((short)value);
                    break;
                case CoreTypes.FixedPoint9_23:
                    Write((int)value);
                    break;
                default:
                    Write(value);
                    break;
            }
        }
    }
}
