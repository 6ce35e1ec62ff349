/*
 * Byte offsets of a serialized message header. The protocol flags and category take one byte each,
 * the type two bytes, the flags four, the timestamp eight and the resource id sixteen, followed by
 * the command id and data, so the payload starts at byte 40.
 */
namespace Pritatia.Efi.HTL.Protocol
{
    class MessageHeader
    {
        
            internal const int ProtocolFlagsOffset = 0;
            internal const int CategoryOffset = 1;
            internal const int MessageOffset = 2;
            internal const int MessageFlagsOffset = (4);
            internal const int TimestampOffset = (8);
            internal const int ResourceIdOffset = (8 + 8);
            internal const int CommandIdOffset = (8 + 8 + 16);
            internal const int DataOffset = (8 + 8 + 16 + 4);
            internal const int PayloadOffset = (8 + 8 + 16 + 4 + 4);
            internal const int ChecksumSize = (20);
    }
}
