/*
 * Eight-byte header that comes before each channel record: a uint channel id at offset 0, then a
 * uint payload length at offset 4.
 */
using System.Runtime.InteropServices;

namespace Pritatia.Efi.HTL.Protocol 
{
[StructLayout(LayoutKind.Explicit, Size=8)]
public struct ChannelStreamHeader
{
    [FieldOffset(ChannelIdOffset)]
    public uint ChannelId;
    [FieldOffset(LengthOffset)]
    public uint Length;

    public const int HeaderSize = 8;
    public const int ChannelIdOffset = 0;
    public const int LengthOffset = 4;
}

}
