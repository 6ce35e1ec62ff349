using System;
using System.IO;
using Pritatia.Efi.Sdk;


namespace Pritatia.Efi.HTL
{
    /// <summary>
    /// A typed channel and how it is formatted for the DCT.
    /// </summary>
    public class ChannelRecord : IMonitorTranslation
    {
        #region IMonitorTranslation

        /// <summary>
        /// HTL channel id (lower 32bits, deserialized as a unint, and you'll see byte patterns in this system object).
        /// </summary>
        public uint Id { get; }
        /// <summary>
        /// HTL channel enumerated value as translated from DctChannelId
        /// </summary>
        public Sdk.Channels Channel { get; }
        public ushort PacketOffset { get; set; }
        public CoreTypes Type { get; }
        public byte BitPosition { get; set; }
        /// <summary>
        /// Size in bytes of the value type, as given by PritatiaBitConverter.SizeOf.
        /// </summary>
        public ushort StorageSize { get { return (ushort)PritatiaBitConverter.SizeOf(Type); } }

        #endregion

        /// <summary>
        /// A ChannelRecord IS deserialized from an HTT broadcast table file, and its creation
        /// is only expected by the PritatiaObjectReader
        /// </summary>
        /// <param name="httReader">reader for the HTT file</param>
        internal ChannelRecord(BinaryReader httReader)
        {
            // Record layout, 8 bytes: uint id, ushort packet offset, byte type code, byte bit
            // position. Type comes before bit position here, unlike BroadcastRecord.
            Id = httReader.ReadUInt32();
            Channel = ChannelBitConverter.ToChannel(Id);
            PacketOffset = httReader.ReadUInt16();
            Type = PritatiaBitConverter.ToPritatiaType(httReader.ReadByte());
            BitPosition = httReader.ReadByte();
        }

        public override string ToString()
        {
            return $"Ch({Id}|{Channel}@{PacketOffset} {Type}";
        }
    }
}
