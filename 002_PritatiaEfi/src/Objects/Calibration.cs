using Pritatia.Efi.Database;
using Pritatia.Efi.IO;
using Pritatia.Efi.Resources;
using Pritatia.Efi.Sdk;
using System;
using System.IO;

namespace Pritatia.Efi.Objects
{
    /// <summary>
    /// Class respresenting a calibration.
    /// </summary>
    public class Calibration : PritatiaSystemObject, IDbSingleTableObjectMapping, IPritatiaPath
    {
        /// <summary>
        /// Serialization format version.
        /// </summary>
        public const byte BinaryFormatVersion = 2;

        /// <summary>
        /// Source Tablename
        /// </summary>
        public static readonly string TableSource = "tblCalibrations";

        /// <summary>
        /// Database/persistent unique id.
        /// </summary>
        [DbInsertOnlyField(true)]
        [DbFieldName("uuid")]
        public PritatiaUUID Id { get; internal set; }

        /// <summary>
        /// The tuner that this calibration is intended for.
        /// </summary>
        [DbFieldName("tuner_uid")]
        public PritatiaUUID Tuner { get; set; }

        /// <summary>
        /// The owner of this calibration.
        /// </summary>
        [DbFieldName("owner_uid")]
        public PritatiaUUID Owner { get; set; }

        /// <summary>
        /// Name of the calibration.
        /// </summary>
        [PritatiaString(StringIds.Name)]
        [DbFieldName("name")]
        public string Name { get; set; }

        /// <summary>
        /// Descriptive information about the calibration.
        /// </summary>
        [PritatiaString(StringIds.Description)]
        [DbFieldName("description")]
        public string Description { get; set; }

        /// <summary>
        /// User notes.
        /// </summary>
        [PritatiaString(StringIds.Notes)]
        [DbFieldName("notes")]
        public string Notes { get; set; }

        /// <summary>
        /// This property indicates where the actual calibration file data may be found.
        /// </summary>
        [PritatiaString(StringIds.Path)]
        [DbFieldName("path")]
        public string Path { get; set; }

        /// <summary>
        /// Path construction rules
        /// </summary>
        [DbFieldName("path_flags")]
        public PritatiaPathFlags PathFlags { get; set; }

        /// <summary>
        /// Parent of this calibration, this could be from the template this cal is based on (globally unique).
        /// </summary>
        [DbFieldName("parent_uid")]
        public PritatiaUUID Parent { get; set; }

        /// <summary>
        /// Identifies what product this calibration is intended for.  A product is a combination of hardware and software configuration.
        /// </summary>
        [DbFieldName("product_id")]
        public Sdk.Products Product { get; set; }

        /// <summary>
        /// Translation table version that is required for proper translation of this calibration on host.
        /// </summary>
        [DbFieldName("htt_version")]
        public ushort HttVersion { get; set; }

        /// <summary>
        /// Target firmware version for this calibration.
        /// </summary>
        [DbFieldName("target_firmware")]
        public FirmwareVersion TargetFirmware { get; set; }

        /// <summary>
        /// Creation date is the date & time not get at the time of creation.
        /// </summary>
        [DbFieldName("created_timestamp")]
        public long Created { get; set; }

        /// <summary>
        /// Modification date is the date & time of the last modification.
        /// </summary>
        [DbFieldName("modified_timestamp")]
        public long Modified { get; set; }

        /// <summary>
        /// Gets the name of the table this object maps to.
        /// </summary>
        public string Table
        {
            get
            {
                return TableSource;
            }
        }

        /// <summary>
        /// Initializes an instance of the calibration type.
        /// </summary>
        public Calibration() : base(SystemObjectId.CalibrationOid)
        {
            Id = PritatiaUUID.Empty;
        }

        /// <summary>
        /// Creates a calibration with a freshly generated id; the parameterless constructor leaves
        /// Id empty.
        /// </summary>
        internal static Calibration New(string name, PritatiaUUID parent)
        {
            return new Calibration(PritatiaUUID.New(), name, parent);
        }

        internal Calibration(PritatiaUUID id, string name, PritatiaUUID parent)
            : base(SystemObjectId.CalibrationOid)
        {
            Id = id;
            Parent = parent;
            Name = name;
            // 0xFFFF marks the translation table version as not yet set, and
            // FirmwareVersion.Invalid does the same for the target firmware.
            HttVersion = 0xFFFF;
            TargetFirmware = FirmwareVersion.Invalid;
            Path = string.Empty;
            PathFlags = PritatiaPathFlags.None;
        }

        /// <summary>
        /// Returns the string representation of the calibration.
        /// </summary>
        /// <returns>name of the calibration</returns>
        public override string ToString()
        {
            // Falls back to the id when the name is null or empty, so the result is never blank.
            return string.IsNullOrEmpty(Name) ? Id.ToString() : Name;
        }

        /// <summary>
        /// Deserializes the object instance from a stream.
        /// </summary>
        /// <param name="input">System.IO.Stream containing serialized system object data.</param>
        public override void Deserialize(System.IO.Stream input)
        {
            var reader = new CoreTypeReader(input, PlatformTarget.Host);
            // Older versions are accepted and only newer ones are rejected, so a reader at version
            // 2 can still load version 1 data.
            var version = reader.ReadByte();
            if (version > BinaryFormatVersion)
            {
                throw new PritatiaObjectDeserializationException(Errors.ObjectUnknumberdVersion, String.Concat("Unsupported Version:", version, "<", BinaryFormatVersion));
            }

            // Skips the reserved byte written by Serialize; reads must follow the exact order of
            // the writes.
            reader.ReadByte(); // reserved

            HttVersion = reader.ReadUInt16();
            // The id is written as a raw byte array while the other ids use the writer's own
            // overload, so both encodings must stay the same length for reads to line up.
            Id = reader.ReadUUID();
            Owner = reader.ReadUUID();
            Tuner = reader.ReadUUID();
            Parent = reader.ReadUUID();
            Product = reader.ReadProduct();
            TargetFirmware = reader.ReadFirmwareVersion();
            Created = reader.ReadInt64();

            // Version 1 data ends after Created, so Modified and PathFlags keep their current
            // values when reading it.
            if (version > 1)
            {
                Modified = reader.ReadInt64();
                PathFlags = (PritatiaPathFlags)reader.ReadUInt32();
            }
        }

        /// <summary>
        /// Serializes the object instance into a stream.
        /// </summary>
        /// <param name="output">System.IO.Stream where serialized object data will be stored.</param>
        public override void Serialize(System.IO.Stream output)
        {
            var w = new CoreTypeWriter(output, PlatformTarget.Host);
            // The version byte must be raised together with BinaryFormatVersion whenever fields
            // are appended, and readers must gate the new fields on it.
            w.Write((byte) BinaryFormatVersion);
            w.WriteByte(0); // reserved
            w.Write(HttVersion);
            w.Write(Id.ToByteArray());
            w.Write(Owner);
            w.Write(Tuner);
            w.Write(Parent);
            w.Write(Product);
            w.Write(TargetFirmware);
            w.Write(Created);
            // Appended fields go at the end so that older readers can stop early and version 1
            // data stays readable.
            w.Write(Modified); // version 2 and above
            w.Write((uint)PathFlags);
        }
    }
}
