using System;
using System.IO;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.HTL
{
	/// <summary>
	/// Translation Record
	/// </summary>
	public class TranslationRecord : ITranslation, IEquatable<TranslationRecord>
	{
		/// <summary>
		/// Bit Mask for the In-Config Field (max 15)
		/// </summary>
		public const uint PARAMETER_ICF_MASK = 0xFF000000;

		/// <summary>
		/// Bit shift of the ICF/present in the packed ID/Location;
		/// </summary>
		public const int PARAMETER_ICF_LOCATION_POS = 24;

		/// <summary>
		/// Bit Mask for the Parameter Offset in Memory (24 Bit)
		/// </summary>
		public const uint PARAMETER_OFFSET_MASK = 0x00FFFFFF;

		/// <summary>
		/// Bit shift of the Offset position (typically none)
		/// </summary>
		public const int PARAMETER_OFFSET_LOCATION_POS = 0;

		/// <summary>
		/// Unique ID from Source
		/// </summary>
		internal readonly uint _id;

        /// <summary>
        /// New HTT Record from ITranslation interface
        /// </summary>
        /// <param name="translation">Pre-defined translation object</param>
        public TranslationRecord(ITranslation translation)
		{
			_id = translation.Id;
			Parameter = translation.Parameter;
			Group = translation.Group;
			Location = translation.Location;
			Rows = translation.Rows;
			Columns = translation.Columns;
			Type = translation.Type;
			Flags = translation.Flags;
		}

		/// <summary>
		/// HTL Translation - From binary reader
		/// </summary>
		/// <param name="httReader"></param>
		internal TranslationRecord(BinaryReader httReader)
		{
			// Record layout is 15 little-endian bytes: id (4), packed group/offset (4), rows,
			// columns, type, flags high byte, flags low (4).
			_id = httReader.ReadUInt32();
			Parameter = PritatiaBitConverter.ToParameter(_id);

			uint location = httReader.ReadUInt32();
			// Top 8 bits hold the group and the low 24 bits hold the offset, e.g. 0x03001234 gives
			// group 3 and location 0x1234.
			Group = PritatiaBitConverter.ToGroup((location & PARAMETER_ICF_MASK) >> PARAMETER_ICF_LOCATION_POS);
			Location = (location & PARAMETER_OFFSET_MASK);
			// Counts are stored minus one, so a stored 0 means 1 and 255 means 256; rows and
			// columns are never 0 here.
			Rows = httReader.ReadByte(); Rows++;
			Columns = httReader.ReadByte(); Columns++;
			Type = PritatiaBitConverter.ToPritatiaType(httReader.ReadByte());
			// Flags are 40 bits, with the extra byte above the low 32, e.g. high 0x01 and low 0x02
			// give 0x100000002.
			ulong flags_h = httReader.ReadByte(); 
			uint flags_l = httReader.ReadUInt32();
			flags_h <<= 32;
			Flags = (Sdk.ParameterFlags)(flags_h | flags_l);
		}

        /// <summary>
        /// Internal Location.
        /// </summary>
        /// <param name="cfg">Configuration List</param>
        /// <param name="offset">Location in Storage</param>
        /// <returns>Location</returns>
        internal static uint GetHTTLocation(uint cfg, uint offset)
		{
			// Reverses the packing done on read; cfg must fit in 8 bits and offset in 24, or bits
			// are lost or overlap. For example, cfg 3 and offset 0x1234 give 0x03001234.
			return (uint)(cfg << PARAMETER_ICF_LOCATION_POS | offset);
		}

        /// <inheritdoc/>
        public override int GetHashCode()
        {
			// Only the low 8 bits of Location survive the shift and are ORed over the id, so
			// collisions are possible, but equal records still hash alike.
			return (int)Location << PARAMETER_ICF_LOCATION_POS | (int)_id;
        }

		/// <summary>
		/// Is record an Array?
		/// </summary>
		public bool IsArray { get => Rows == 1 && Columns > 1; }

		/// <summary>
		/// How many of this type in in an array.
		/// </summary>
		public int Elements { get => Rows * Columns; }

        /// <summary>
        /// Pritatia Parameter encoded in 32 bit address.
        /// </summary>
        public Parameters Parameter { get; set; }

        /// <summary>
        /// ID of record.
        /// </summary>
        public uint Id { get => _id; }

        /// <summary>
        /// Storage Location of data in config.
        /// </summary>
        public uint Location { get; set; }

        /// <summary>
        /// Configuration Group / Segment
        /// </summary>
        public ParameterGroups Group { get; set; }

        /// <summary>
        /// Flags from HTL format.
        /// </summary>
        public Sdk.ParameterFlags Flags { get; set; }

        /// <summary>
        /// Number of rows.
        /// </summary>
        public int Rows { get; set; }

        /// <summary>
        /// Pritatia Type.
        /// </summary>
        public CoreTypes Type { get; set; }

        /// <summary>
        /// Number of columns.
        /// </summary>
        public int Columns { get; set; }

        /// <summary>
        /// Storage size;
        /// </summary>
        public int StorageSize { get => Elements * PritatiaBitConverter.SizeOf(Type); }

		/// <summary>
		/// ToString
		/// </summary>
		/// <returns></returns>
		public override string ToString() => $"Trans({Id}:{Parameter}@{Location} of {Group}|{Flags}|{Rows}x{Columns}x{Type}={StorageSize})";

		#region IEquatable<TranslationRecord>
		/// <inheritdoc/>
		public override bool Equals(object obj)
		{
			return obj is TranslationRecord other && Equals(other);
		}

		/// <inheritdoc/>
		public bool Equals(TranslationRecord other)
		{
			if (other == null)
				return false;

			if (object.ReferenceEquals(this, other))
				return true;

			// Parameter is not compared; records from a table derive it from the id.
			return (_id == other._id && Group == other.Group && Type == other.Type && Location == other.Location &&
				Flags == other.Flags && Rows == other.Rows && Columns == other.Columns);
		}
		#endregion
	}
}
