/*
 * Splits a 29-bit extended CAN id into its fields and builds one from two endpoint descriptors.
 * Bit 28 is the frame type, bits 25-27 the target endpoint id, bits 14-24 the target serial, bits
 * 11-13 the source endpoint id and bits 0-10 the source serial. Target and Source each take their
 * id and serial together as 14 bits.
 */
using Pritatia.Efi.Comms.Endpoints;

namespace Pritatia.Efi.Comms.Transport.Can
{
    public class CanId
    {
        #region Bit Mapping
        const int CommandMask = 0b1;
        internal const int CommandPosition = 28;

        internal const int EndPointMask = 0b11111111111111;
        internal const int EndPointIdMask = 0b111;
        public const int EndPointSerialMask = 0b11111111111;

        #region Target
        internal const int TargetIdPosition = 25;
        internal const int TargetSerialPosition = 14;
        #endregion //Target

        #region Source
        internal const int SourceIdPosition = 11;
        const int SourceSerialPosition = 0;
        #endregion //Source
        #endregion //Bit Mapping

        /// <summary>
        /// For example, id 0x0E000805 gives type 0, target id 7, target serial 0, source 0x805,
        /// source id 1 and source serial 5.
        /// </summary>
        public CanIdType Type => (CanIdType)(Id >> CommandPosition & CommandMask);
        public short Target => (short)((Id >> TargetSerialPosition) & EndPointMask);
        public CanEndpointIds TargetId => (CanEndpointIds)((Id >> TargetIdPosition) & EndPointIdMask);
        public short TargetSerial => (short)((Id >> TargetSerialPosition) & EndPointSerialMask);
        public short Source => (short)(Id & EndPointMask);
        public CanEndpointIds SourceId => (CanEndpointIds)((Id >> SourceIdPosition) & EndPointIdMask);

        public short SourceSerial => (short)(Id & EndPointSerialMask);

        public uint Id { get; private set; }

        public CanId(uint id) => Id = id;
        public override string ToString() => $"CanId[{this.Type} trgt:{this.TargetId} trgtser:{this.TargetSerial:X} src:{this.SourceId} {this.SourceSerial:X}]";

        /// <summary>
        /// Gives a shorter log form for broadcast traffic and falls back to ToString for everything
        /// else, including data frames sent to a specific target. The parse argument is not read.
        /// </summary>
        public string ToString(bool parse)
        {
            if (this.Type == CanIdType.Data)
            {
                if (this.TargetId == CanEndpointIds.Broadcast)
                {
                    if (SourceId == CanEndpointIds.SubTyped)
                    {
                        // For sub-typed sources the target serial carries a subtype in its upper
                        // bits and an instance in its low three bits, so serial 83 reads as
                        // subtype 10, instance 3.
                        return $"ChData fr:{this.SourceSerial}({this.SourceId}) brcst id:{this.TargetSerial}({(EfiEndpointSubTypes)(byte)(this.TargetSerial >> 3)} i:{this.TargetSerial & 7})";
                    }
                    else if (SourceId == CanEndpointIds.Ecu)
                    {
                        return $"EcuCh fr:{this.SourceSerial}({this.SourceId}) brcst id:{this.TargetSerial}";
                    }
                    else
                    {
                        return $"ChData fr:{this.SourceSerial}({this.SourceId}) brcst id:{this.TargetSerial}(i:{this.TargetSerial & 7})";
                    }
                }
            }
            else if (this.TargetId == CanEndpointIds.Broadcast)
            {
                // In a broadcast command the target serial is the command code.
                return $"BrdCmd fr:{this.SourceSerial}({this.SourceId}):{(BroadcastCommands)this.TargetSerial}";
            }

            return ToString();
        }

        /// <summary>
        /// Converts each descriptor to short and keeps 14 bits of each. The source goes in bits
        /// 0-13 and the target in bits 14-27, with the type at bit 28.
        /// </summary>
        public static CanId Create(CanIdType type, CanEndpointDescriptor source, CanEndpointDescriptor target)
        {
            return new CanId(
                (((uint)type) << CommandPosition) |
                (uint)(((short)(source) & EndPointMask)) |
                (uint)((((short)(target) & EndPointMask)) << TargetSerialPosition));
        }
    }
}
