/*
 * Records which master revision and calibration revision a piece of hardware takes part in. Its
 * binary form is a four-byte header, a version byte and three padding bytes, followed by the
 * hardware id and the two revisions, and Serialize and Deserialize must keep that exact order.
 */
using Pritatia.Efi.IO;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Objects;
using System;

namespace Pritatia.Efi.Calibration
{
    public class MasterParticipationDescriptor : PritatiaSystemObject
    {
        private const byte BinaryVersion = 0;
        public PritatiaUUID HardwareUUId { get; protected set; }
        public CalibrationRevision MasterRevision { get; protected set; }
        public CalibrationRevision CalibrationRevision { get; protected set; }
        public MasterParticipationDescriptor() : base(SystemObjectId.ParticipationDescriptorOid)
        {
            // Defaults to the empty id and fresh revisions rather than null, so ToString and
            // Serialize work on a new object.
            HardwareUUId = PritatiaUUID.Empty;
            MasterRevision = new CalibrationRevision();
            CalibrationRevision = new CalibrationRevision();
        }

        public MasterParticipationDescriptor(PritatiaUUID hwId, CalibrationRevision masterRev, CalibrationRevision calRev) : base(SystemObjectId.ParticipationDescriptorOid)
        {
            HardwareUUId = hwId;
            MasterRevision = masterRev;
            CalibrationRevision = calRev;
        }
        public override void Deserialize(Stream input)
        {
            var reader = new CoreTypeReader(input);
            var version = reader.ReadByte();
            // Only version 0 is accepted; any higher version byte throws.
            if (version > BinaryVersion)
            {
                throw new PritatiaObjectDeserializationException($"{Type}:{BinaryVersion}<{version}");
            }
            // The padding is read and dropped only to reach the hardware id at offset 4.
            var pad8 = reader.ReadByte();
            var pad16 = reader.ReadUInt16();
            HardwareUUId = reader.ReadUUID();
            MasterRevision = reader.ReadRevision();
            CalibrationRevision = reader.ReadRevision();
        }

        public override void Serialize(Stream output)
        {
            CoreTypeWriter writer = new CoreTypeWriter(output);
            writer.WriteByte(BinaryVersion);
            // These three zero bytes must match the one-byte and two-byte padding that Deserialize
            // skips.
            writer.WriteByte(0); // pad8
            writer.WriteByte(0); // pad16[0]
            writer.WriteByte(0); // pad16[1]
            writer.Write(HardwareUUId);
            writer.Write(MasterRevision);
            writer.Write(CalibrationRevision);
        }

        public override string ToString()
        {
            return $"hw:{HardwareUUId} mstr:{MasterRevision} cal:{CalibrationRevision}";
        }
    }
}
