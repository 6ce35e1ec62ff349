/*
 * Reads object containers one at a time: QueueNext decodes the 12-byte header in the source byte
 * order and classifies the id, ReadNext reads and checks the payload and builds the matching
 * object through Create, and Pick skips forward to a given type. Unknown ids and payloads that
 * fail to deserialize come back as UnknownPritatiaObject instead of stopping the read, so the
 * stream stays at the next container. The end of the stream, or a header with an unknown id and no
 * payload, ends a read.
 */
using System;
using System.IO;
using System.Linq;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Objects;

namespace Pritatia.Efi.IO
{
    /// <summary>
    /// Reads the containers PritatiaObjectWriter writes and builds the object each one holds.
    /// </summary>
    public class PritatiaObjectReader : CoreTypeReader
    {
        private readonly IPritatiaLogger _logger;

        public PritatiaObjectReader(Stream input) : this(input, PlatformTarget.Host, null)
        {
        }

        public PritatiaObjectReader(Stream input, PlatformTarget source) : this(input, source, null)
        {
        }

        public PritatiaObjectReader(Stream input, PlatformTarget source, IPritatiaLogger logger) : base(input, source)
        {
            _logger = DebugLogger.SafeLogger(logger);
        }

        /// <summary>
        /// Reads one container header and returns the payload length, leaving the stream at the
        /// payload. oid is Undefined unless the id is a known object or group with a valid version.
        /// </summary>
        public static uint QueueNext(EndianessReader reader, out SystemObjectId oid, out uint objId, out PritatiaObjectContainerFlags flags, out bool legacy)
        {
            // The public form drops the container version, which only ReadNext needs.
            return QueueNext(reader, out oid, out objId, out flags, out legacy, out _);
        }

        private static uint QueueNext(EndianessReader reader, out SystemObjectId oid, out uint objId, out PritatiaObjectContainerFlags flags, out bool legacy, out byte version)
        {
            objId = reader.ReadUInt32();
            // Example: 0x00000301 gives version 1 from the low byte and flags 0x3 from the bits
            // above it.
            var versionAndFlags = reader.ReadUInt32();
            var length = reader.ReadUInt32();
            version = (byte)versionAndFlags;
            flags = (PritatiaObjectContainerFlags)(versionAndFlags >> 8);
            // legacy is computed from the raw id and version even when oid ends up Undefined.
            legacy = PritatiaSystemObject.IsLegacyIcf(objId, version);
            oid = (SystemObjectId)objId;
            // An id counts as known if it maps to a system object id or is a defined parameter
            // group.
            bool known = PritatiaBitConverter.ToSystemId(objId) != SystemObjectId.InvalidOid || IsGroup(objId);
            if (!known || !PritatiaSystemObject.IsValidVersion(version, oid))
            {
                // The length is still returned so the caller can read past the payload of an
                // unknown container.
                oid = SystemObjectId.Undefined;
            }
            return length;
        }

        private static bool IsGroup(uint objId)
        {
            var group = (Sdk.ParameterGroups)objId;
            // Invalid is excluded even though it is a defined member of the enum.
            return group != Sdk.ParameterGroups.Invalid && Enum.IsDefined(typeof(Sdk.ParameterGroups), group);
        }

        /// <summary>
        /// Reads the next object. At the end of the stream, or at an empty header, it returns an
        /// object of type Invalid, or null when invalidAsObject is false.
        /// </summary>
        public PritatiaSystemObject ReadNext(bool invalidAsObject = true)
        {
            uint objId, length;
            SystemObjectId oid;
            PritatiaObjectContainerFlags flags;
            byte version;
            try
            {
                // Reads through this reader, so the header follows the byte order given at
                // construction.
                length = QueueNext(this, out oid, out objId, out flags, out _, out version);
            }
            catch (EndOfStreamException)
            {
                // Also covers a header cut short at the end of the stream.
                return invalidAsObject ? new InvalidPritatiaObject() : null;
            }
            // An unknown id with zero length ends the read; an unknown id with a payload carries
            // on and becomes an UnknownPritatiaObject.
            if (oid == SystemObjectId.Undefined && length == 0)
            {
                return invalidAsObject ? new InvalidPritatiaObject() : null;
            }
            // ReadBytes returns fewer bytes at the end of the stream instead of throwing, hence
            // the length check.
            var payload = ReadBytes((int)length);
            if (payload.Length != length)
            {
                throw new PritatiaObjectDeserializationException($"Object {objId}: {payload.Length} of {length} bytes");
            }
            // The hash follows the payload only when the Hash flag is set; it is recomputed with
            // the writer's ComputeHash, and a hash cut short by the end of the stream also fails
            // the compare.
            if (flags.HasFlag(PritatiaObjectContainerFlags.Hash)
                && !ReadBytes(PritatiaHash.SizeBytes).SequenceEqual(PritatiaObjectWriter.ComputeHash(payload)))
            {
                throw new PritatiaObjectDeserializationException($"Object {objId}: hash mismatch");
            }
            // Create returns null only for Undefined, that is an id that is unknown or carries an
            // invalid version.
            var obj = Create(oid, objId);
            if (obj == null)
            {
                _logger.Warning($"Unknown object {objId}, {length} bytes");
                // Keeps the header values so the caller can see what was skipped; the payload has
                // already been consumed.
                return new UnknownPritatiaObject(objId, (uint)flags, version, length);
            }
            try
            {
                // A read-only stream over the checked payload.
                obj.Deserialize(new MemoryStream(payload, false));
            }
            catch (PritatiaSystemException e)
            {
                // Only PritatiaSystemException becomes an unknown object; other exceptions reach
                // the caller.
                return new UnknownPritatiaObject(objId, (uint)flags, version, length) { PritatiaException = e };
            }
            if (obj is RawObject raw)
            {
                // A RawObject also keeps the exact payload bytes.
                raw.ObjectBytes = payload;
            }
            return obj;
        }

        /// <summary>
        /// Reads objects until one of the given type, which it returns; null when none follows.
        /// </summary>
        public PritatiaSystemObject Pick(SystemObjectId type)
        {
            PritatiaSystemObject obj;
            // Objects of other types, unknown ones included, are read and dropped; null at the end
            // of the stream ends the search, and exceptions from ReadNext pass through.
            while ((obj = ReadNext(false)) != null)
            {
                if (obj.Type == type)
                {
                    return obj;
                }
            }
            return null;
        }

        private static PritatiaSystemObject Create(SystemObjectId oid, uint objId)
        {
            // Groups are checked before the switch, so any valid group id becomes an
            // IndividualConfigurationFile; the Undefined test keeps out groups with an invalid
            // version.
            if (oid != SystemObjectId.Undefined && IsGroup(objId))
            {
                return new IndividualConfigurationFile((Sdk.ParameterGroups)objId);
            }
            switch (oid)
            {
                case SystemObjectId.Undefined: return null;
                case SystemObjectId.TranslationTableOid: return new HTL.TranslationTable();
                case SystemObjectId.CalibrationOid: return new Objects.Calibration();
                case SystemObjectId.MasterCalibrationOid: return new Calibration.MasterCalibration();
                case SystemObjectId.ParticipationDescriptorOid: return new Calibration.MasterParticipationDescriptor();
                case SystemObjectId.StringTableOid: return new StringTable();
                case SystemObjectId.LocaleOid: return new Locale();
                case SystemObjectId.PritatiaModuleOid: return new PritatiaModule();
                case SystemObjectId.ByteStreamOid: return new ByteStream();
                case SystemObjectId.ContainerOid: return new Container();
                case SystemObjectId.DatalogContainerOid: return new DatalogContainer();
                case SystemObjectId.PritatiaHashCollectionOid: return new PritatiaHashCollection();
                case SystemObjectId.ActivationRecordOid: return new ActivationRecords();
                case SystemObjectId.ObjectParcel: return new Parcel();
                case SystemObjectId.HTLProtocolOid: return new HTL.Protocol.Message();
                case SystemObjectId.HTLConnectionInformationOid: return new HTL.Information();
                case SystemObjectId.HTLSessionInformationOid: return new HTL.Sessions.SessionInformation();
                case SystemObjectId.HTLEventOid: return new HTL.Events.HTLEvent();
                // Known ids without a dedicated class are kept as RawObject.
                default: return new RawObject(oid);
            }
        }
    }
}
