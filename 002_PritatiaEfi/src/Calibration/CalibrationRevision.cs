/*
 * Describes one saved revision of a calibration, mapped to database columns through the
 * DbFieldName attributes. Id stays null until a row exists. Equality, hashing and the operators
 * use only CalibrationId and Id, never the name, description or timestamp. The serialized form is
 * the calibration id, " - ", then the revision number, and FromString reads it back.
 */
using Pritatia.Efi.Database;
using Pritatia.Efi.Sdk;

using System;

namespace Pritatia.Efi.Calibration
{
    public class CalibrationRevision : IEquatable<CalibrationRevision>, IPritatiaAutoRowId
    {
        private const string DividerString = " - ";

        [DbInsertOnlyField]
        [DbFieldName("id")]
        public long? Id { get; set; }
        /// <summary>
        /// Throws CalibrationException while Id is null, that is, before the row has been inserted.
        /// </summary>
        public long RevisionId {
            get {
                if (Id.HasValue == false) {
                    throw new CalibrationException($"Revision {CalibrationId} doesn't exist yet.");
                }
                return Id.Value;
            }
        }

        [DbFieldName("calibration_uid")]
        public PritatiaUUID CalibrationId { get; set; }
        [DbFieldName("parent")]
        public long ParentId { get; set; }

        [DbFieldName("name")]
        public string Name { get; set; }

        [DbFieldName("description")]
        public string Description { get; set; }

        [DbFieldName("timestamp")]
        public long Timestamp { get; set; }

        /// <summary>
        /// A revision is valid when it has a calibration id and either a row id or a zero
        /// timestamp.
        /// </summary>
        public bool IsEmpty => PritatiaUUID.IsNullOrEmpty(CalibrationId);
        public bool IsInitialRevision => Timestamp == 0;
        public bool IsValidRevision => IsEmpty == false && (Id.HasValue || IsInitialRevision);

        /// <summary>
        /// Compares only calibration ids, so any revision of the same calibration matches. A null
        /// argument returns false.
        /// </summary>
        public bool IsAncestor(CalibrationRevision otherRev)
        {
            if (otherRev == null) {
                return false;
            }

            return CalibrationId.Equals(otherRev.CalibrationId);
        }

        /// <summary>
        /// Returns true if the only valid field is the calibration UUID, meaning that normally this is only a key.
        /// It can still have a revision number.
        /// </summary>
        public bool IsKeyOnly => string.IsNullOrEmpty(Name) || IsEmpty || Name.Equals(CalibrationId.ToString());

        /// <summary>
        /// An empty calibration id makes IsEmpty true, so this revision is never valid.
        /// </summary>
        public CalibrationRevision()
        {
            CalibrationId = PritatiaUUID.Empty;
            Timestamp = 0;
        }

        /// <summary>
        /// Copies the name, description, timestamp, calibration id and row id.
        /// </summary>
        public CalibrationRevision(CalibrationRevision other)
        {
            Name = other.Name;
            Description = other.Description;
            Timestamp = other.Timestamp;
            CalibrationId = other.CalibrationId;
            Id = other.Id;
        }

        /// <summary>
        /// Creates an unsaved revision stamped with the current time. RevisionId throws until Id is
        /// assigned.
        /// </summary>
        public CalibrationRevision(PritatiaUUID calibrationUUId, string name, string description)
        {
            if (calibrationUUId == null) {
                throw new CalibrationException("Calibration Identifier must not be null");
            }

            CalibrationId = calibrationUUId;
            Name = name;
            Description = description;
            Timestamp = Time.Now;
            Id = null;
        }

        /// <summary>
        /// The name becomes the calibration id text. The description becomes the revision number
        /// unless it is 0, so revision 7 gives Description "7".
        /// </summary>
        public CalibrationRevision(PritatiaUUID calibrationUUId, long revision)
        {
            if (calibrationUUId == null) {
                throw new CalibrationException("Calibration Identifier must not be null");
            }

            CalibrationId = calibrationUUId;
            Id = revision;
            Name = calibrationUUId.ToString();
            if (revision != 0) {
                Description = revision.ToString();
            }
            Timestamp = Time.Now;
        }

        /// <summary>
        /// Creates a key-only revision.
        /// </summary>
        public CalibrationRevision(PritatiaUUID calibrationUUId)
        {
            // Id, Name and Description stay null. The zero timestamp makes this an initial
            // revision, so it is valid whenever the calibration id is not empty.
            CalibrationId = calibrationUUId;
            Timestamp = 0;
        }

        /// <summary>
        /// Expects the first 32 characters to be the calibration id. With "&lt;id&gt; - 12",
        /// Substring(35) yields "12" and revision 12. A string without '-', or a failed parse,
        /// gives revision 0.
        /// </summary>
        public static CalibrationRevision FromString(String str)
        {
            PritatiaUUID id = new PritatiaUUID(str.Substring(0, 32));
            long revision = 0;

            if (str.Contains('-')) {
                long.TryParse(str.Substring(32 + DividerString.Length), out revision);
            }

            return new CalibrationRevision(id, revision);
        }

        /// <summary>
        /// The serialized form is the one FromString reads. A null Id leaves nothing after the
        /// divider, which parses back as revision 0.
        /// </summary>
        public string ToString(bool serializeFormat)
        {
            if (serializeFormat) {
                return $"{CalibrationId}{DividerString}{Id}";
            } else {
                return ToString();
            }
        }

        /// <summary>
        /// With Name "Base" and Description "7", the output starts "Base, 7 (" followed by the id
        /// and revision and the formatted timestamp.
        /// </summary>
        public override string ToString()
        {
            string str = Name;
            if (string.IsNullOrEmpty(Description) == false) {
                str += $", {Description}";
            }
            return $"{str} ({CalibrationId.ToString(true)}.{Id}) on {Time.Then(Timestamp)}";
        }

        public override bool Equals(object obj)
        {
            CalibrationRevision crObj = obj as CalibrationRevision;

            if (crObj is not null) {
                return Equals(crObj);
            }
            return false;
        }

        /// <summary>
        /// Combines exactly the two fields Equals compares. A null Id hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return CalibrationId.GetHashCode() ^ Id.GetHashCode();
        }

        public bool Equals(CalibrationRevision other)
        {
            // Two null Ids compare equal through nullable ==.
            return other != null && CalibrationId == other.CalibrationId && Id == other.Id;
        }

        /// <summary>
        /// Two nulls are equal and one null is unequal; only when both sides are non-null does the
        /// comparison go to Equals.
        /// </summary>
        public static bool operator ==(CalibrationRevision lhs, CalibrationRevision rhs)
        {
            if (lhs is not null && rhs is not null) {
                return lhs.Equals(rhs);
            } else {
                return object.ReferenceEquals(lhs, rhs);
            }
        }

        public static bool operator !=(CalibrationRevision lhs, CalibrationRevision rhs)
        {
            if (lhs is not null && rhs is not null) {
                return !lhs.Equals(rhs);
            } else {
                return !object.ReferenceEquals(lhs, rhs);
            }
        }
    }
}
