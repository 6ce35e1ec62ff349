using System;
using System.IO;
using Pritatia.Efi.Objects;

namespace Pritatia.Efi.HTL
{
    /// <summary>
    /// Pritatia Translation Layer Information
    /// </summary>
    public class Information : PritatiaSystemObject
	{
		/// <summary>
		/// Connection Id
		/// </summary>
		public Guid ConnectionId { get; internal set; } = Guid.Empty;

		/// <summary>
		/// Current State.
		/// </summary>
		public HTLState State { get; internal set; } = HTLState.Disconnected;

		/// <summary>
		/// Event Stream / Descriptor.
		/// </summary>
		public string EventStreamDescriptor { get; internal set; } = "";

		/// <summary>
		/// Holds an invalid information object.
		/// </summary>
		public static Information InvalidConnection = new Information(Guid.Empty, "", HTLState.Error);

        /// <summary>
        /// HTL Connection Information - Blank;
        /// </summary>
        public Information() : this(Guid.Empty, "", HTLState.Disconnected) { }

        internal Information(Guid id, string streamDescriptor, HTLState state) : base(SystemObjectId.HTLConnectionInformationOid)
		{
			ConnectionId = id;
			EventStreamDescriptor = streamDescriptor;
			State = state;
		}

        internal Information(Guid id, string streamDescriptor) : this(id, streamDescriptor, HTLState.Connected) { }

        /// <inheritdoc/>
        public override void Serialize(Stream output)
        {
            // Fields are written as a 16-byte Guid, one state byte, then a length-prefixed string;
            // Deserialize reads them back in this same order.
            BinaryWriter buffer = new BinaryWriter(output);

			buffer.Write(ConnectionId.ToByteArray());
			// The state is stored in a single byte, so every HTLState value must fit in 0..255 to
			// survive a round trip.
			buffer.Write((byte)State);
			buffer.Write(EventStreamDescriptor);
		}

        /// <inheritdoc/>
        public override void Deserialize(Stream target)
        {
			BinaryReader buffer = new BinaryReader(target);

			// The Guid constructor throws if fewer than 16 bytes remain, so a truncated stream
			// fails here rather than yielding a partial id.
			ConnectionId = new Guid(buffer.ReadBytes(16));
			State = (HTLState)buffer.ReadByte();
			// ReadString expects the 7-bit length prefix that BinaryWriter.Write(string) produces.
			EventStreamDescriptor = buffer.ReadString();
        }
    }
}
