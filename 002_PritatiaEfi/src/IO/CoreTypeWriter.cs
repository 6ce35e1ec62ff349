/*
 * Writes each core type as its underlying number or bytes through EndianessWriter's
 * byte-order-aware writes, so enums and ids land in the target's order; string entries go to a
 * StringStreamWriter on the same stream.
 */
using Pritatia.Efi.Calibration;
using Pritatia.Efi.Resources;
using Pritatia.Efi.Sdk;
using System.IO;
using System.Text;

namespace Pritatia.Efi.IO
{
    /// <summary>
    /// Writes the core types in the layout CoreTypeReader reads them.
    /// </summary>
    public class CoreTypeWriter : EndianessWriter
    {
        /// <summary>
        /// Host order unless the caller asks for Module.
        /// </summary>
        public CoreTypeWriter(Stream output, PlatformTarget target = PlatformTarget.Host) : base(output, target)
        {
        }

        public void Write(Products product)
        {
            // Two bytes, matching the UInt16 product field of the translation table layout.
            Write((ushort)product);
        }

        public void Write(Sdk.ParameterGroups group)
        {
            Write((uint)group);
        }

        public void Write(PritatiaPathFlags flags)
        {
            Write((uint)flags);
        }

        public void Write(Parameters parameter)
        {
            Write((uint)parameter);
        }

        public void Write(FirmwareVersion version)
        {
            Write((uint)version);
        }

        public void Write(PritatiaUUID uuid)
        {
            // Raw bytes from ToByteArray, never swapped for the target.
            Write(uuid.ToByteArray());
        }

        public void Write(CalibrationRevision revision)
        {
            // UUID first, then the Int64 revision, as ReadRevision reads them.
            Write(revision.CalibrationId);
            Write(revision.RevisionId);
        }

        public void Write(Sdk.Channels channel)
        {
            Write((uint)channel);
        }

        public void Write(CoreTypes type)
        {
            Write((byte)type);
        }

        /// <summary>
        /// One id/length/string entry in the StringStreamWriter format.
        /// </summary>
        public void Write(string str, StringIds strId)
        {
            // Flushes first so anything this writer holds reaches BaseStream before the other
            // writer appends to it.
            Flush();
            new StringStreamWriter(BaseStream, Encoding.UTF8).Write(strId, str);
        }

        public void WriteByte(int value)
        {
            // Keeps only the low 8 bits: 300 writes 44.
            Write((byte)value);
        }

        public void Zeros(int count)
        {
            // A count of zero writes nothing; a negative count throws when the array is made.
            Write(new byte[count]);
        }
    }
}
