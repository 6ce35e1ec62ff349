/*
 * Master calibration record kept in tblMasterCalibrations that groups controller calibrations
 * under one id. Serialize writes a format version, then the id, owner, tuner, created and modified
 * times and path flags, and Deserialize reads them back in the same order. Name, the controller
 * list and ControllerConfigurationId are not part of this binary form.
 */
using Pritatia.Efi.Database;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Resources;
using System.Collections.Generic;
using Pritatia.Efi.IO;
using Pritatia.Efi.Hardware;
using System.Linq;

namespace Pritatia.Efi.Calibration
{ 
    public class MasterCalibration : CalibrationBase
    {
        public const byte BinaryFormatVersion = 1;
        public static string TableSource = "tblMasterCalibrations";
        public MasterCalibration() : base(SystemObjectId.MasterCalibrationOid) 
        {
            // Starts with an empty sequence so callers can enumerate before controllers are
            // attached.
            ControllerCalibrations = Enumerable.Empty<ControllerCalibration>();
        }

        public MasterCalibration(PritatiaUUID id, string name) : this()
        {
            Id = id;
            Name = name;
        }

        [DbFieldName("controller_config_id")]
        public long ControllerConfigurationId { get; set; }

        public IEnumerable<ControllerCalibration> ControllerCalibrations { get; set; }
        public override string Table => TableSource;

        public override void Serialize(Stream output)
        {
            var writer = new CoreTypeWriter(output);
            // The version goes out as a 32-bit value even though the constant is a byte, matching
            // the ReadUInt32 in Deserialize.
            writer.Write((uint)BinaryFormatVersion);
            writer.Write(Id.ToByteArray());
            writer.Write(OwnerId);
            writer.Write(TunerId);
            writer.Write(Created);
            writer.Write(Modified);
            writer.Write((uint)PathFlags);
        }

        public override void Deserialize(Stream input)
        {
            var reader = new CoreTypeReader(input);
            var version = reader.ReadUInt32();
            // Versions 0 and 1 are accepted; a stream starting with version 2 throws before any
            // other field is read.
            if (version > BinaryFormatVersion)
            {
                throw new PritatiaObjectDeserializationException($"Unsupported Version:{version}<{BinaryFormatVersion}");
            }
            Id = reader.ReadUUID();
            OwnerId = reader.ReadUUID();
            TunerId = reader.ReadUUID();
            
            Created = reader.ReadInt64();
            Modified = reader.ReadInt64();
            PathFlags = (PritatiaPathFlags)reader.ReadUInt32();
        }
        
    }
}
