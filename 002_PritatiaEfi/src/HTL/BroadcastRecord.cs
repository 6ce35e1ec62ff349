using System;
using System.IO;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.HTL
{
    /// <summary>
    /// A Broadcast channel
    /// </summary>
    public class BroadcastRecord : IBroadcastTranslation
    {
        #region IBroadcastTranslation

        /// <summary>
        /// HTL channel id (lower 32bits, deserialized as a unint, and you'll see byte patterns in this system object).
        /// </summary>
        public uint Id { get; }

        /// <summary>
        /// HTL channel enumerated value as translated from BroadcastChannelId
        /// </summary>
        public Sdk.Channels Channel { get; }

        public ushort BroadcastIndex { get; set; }
        public byte  FrameOffset { get; set; }
        public CoreTypes Type { get; }

        /// <summary>
        /// Number of bytes required in broadcast stream
        /// </summary>
        public ushort StorageSize { get { return (ushort)PritatiaBitConverter.SizeOf(Type); } }

        #endregion

        /// <summary>
        /// A BroadcastRecord IS deserialized from an HTT broadcast table file, and its creation
        /// is only expected by the PritatiaObjectReader
        /// </summary>
        /// <param name="httReader">reader for the HTT file</param>
        internal BroadcastRecord(BinaryReader httReader)
        {
            // Record layout, 8 bytes: uint id, ushort broadcast index, byte frame offset, byte
            // type code.
            Id = httReader.ReadUInt32();
            Channel = ChannelBitConverter.ToChannel(Id);
            BroadcastIndex = httReader.ReadUInt16();
            FrameOffset = httReader.ReadByte();
            Type = PritatiaBitConverter.ToPritatiaType(httReader.ReadByte());
        }

        public override string ToString()
        {
            return $"BrdcstCh({Id}:{Channel} @ {BroadcastIndex} offset: {FrameOffset}";
        }
    }
}
