using System;
using System.IO;
using Pritatia.Efi.Objects;

namespace Pritatia.Efi.HTL.Events
{
    /// <summary>
    /// This class is the message sent over the event stream noting a change to the change to the logging status
    /// </summary>
    public class LoggingStatus : PritatiaSystemObject
	{
        internal LoggingStatus(Uri path, long size, LoggingState state) : base(SystemObjectId.HTLLoggingStatusOid)
		{
			Path = path;
			LogSize = size;
			State = state;
		}

        public LoggingState State { get; private set; }

        public long LogSize { get; private set; }

        public Uri Path { get; private set; }

		/// <summary>
		/// Sent as one byte, so new values must stay at 255 or below.
		/// </summary>
		public enum LoggingState : byte
		{
			Stopped = 0,
			Status,
			Started
		}

        
        /// <summary>
        /// Field order is size, state, path. It must match Serialize, and Path cannot be null
        /// there.
        /// </summary>
        public override void Deserialize(Stream input)
        {
            var br = new BinaryReader(input);

            LogSize = br.ReadInt64();
            State = (LoggingState) br.ReadByte();
            // The string must parse as an absolute URI, or the Uri constructor throws.
            Path = new Uri(br.ReadString());
        }

        public override void Serialize(Stream output)
        {
            var bw = new BinaryWriter(output);
            bw.Write(LogSize);
            bw.Write((byte) State);
            bw.Write(Path.ToString());
        }
    }
}
