/*
 * Packs and unpacks 32-bit channel words. The top two bits hold a channel class, bit 29 an
 * input/output flag, bits 20 to 28 an IO index, and the low 20 bits a channel number looked up in
 * Efi.Sdk.Channels. The predicates are built on the extractors, and ToString tries the IO,
 * predefined, extended and unclassified forms in that order to build a short label.
 */
namespace Pritatia.Efi;

public static class ChannelBitConverter
{
    internal const int ChannelClassShift = 30;
    internal const int ChannelIOShift = 29;
    internal const int ChannelIOIndexShift = 20;    

    internal const uint ChannelClassPredefined = 0x000FFFFF;
    internal const uint ChannelClassMask = 0xC0000000;
    internal const uint ChannelIOMask = 0x20000000;
    internal const uint ChannelIOIndexMask = 0x1FF00000;

    /// <summary>
    /// The nine index bits are masked before the shift, so the result is always 0 to 511; for
    /// example 0x40300005 gives 3.
    /// </summary>
    public static int ToIOIndex(uint channel) => ((int)(channel & ChannelIOIndexMask) >> ChannelIOIndexShift);
    public static ChannelIOTypes ToInputOutput(uint channel) => (ChannelIOTypes)((channel & ChannelIOMask) >> ChannelIOShift);
    public static ChannelClasses ToChannelClass(uint channel) => (ChannelClasses)(channel >> ChannelClassShift);

    public static bool IsInput(uint channel) => (IsIO(channel) && (ToInputOutput(channel) == ChannelIOTypes.Input));
    public static bool IsOutput(uint channel) => (IsIO(channel) && (ToInputOutput(channel) == ChannelIOTypes.Output));
    public static bool IsPadding(uint channel) => channel == uint.MaxValue;
    public static bool IsExtended(uint channel) => ToChannelClass(channel) == ChannelClasses.Extended;
    public static bool IsIO(uint channel) => ToChannelClass(channel) == ChannelClasses.IO;
    public static bool IsPredefined(uint channel) => channel < ChannelClassPredefined;

    /// <summary>
    /// Sets the class bits to 01, shifts the index to bit 20 and ORs in the channel number. The
    /// index must be 0 to 511 to stay inside its field.
    /// </summary>
    public static uint MakeInput(int index, Efi.Sdk.Channels ch = Efi.Sdk.Channels.HTL_CH_ID_INVALID) =>
        0x40000000U | ((uint)index << ChannelIOIndexShift) | (uint)ch;

    /// <summary>
    /// Only the low 32 bits of the long are decoded.
    /// </summary>
    public static Efi.Sdk.Channels ToChannel(long channel) => ToChannel((uint)channel);

    public static Efi.Sdk.Channels ToChannel(uint channel)
    {
        Efi.Sdk.Channels result = Efi.Sdk.Channels.HTL_CH_ID_INVALID;

        // Only the low 20 bits are looked up. TryParse accepts any numeric string, so IsDefined is
        // what rejects values with no named member, which leaves the result HTL_CH_ID_INVALID.
        uint req = channel & ChannelClassPredefined;
        if (System.Enum.TryParse(req.ToString(), out Efi.Sdk.Channels val))
        {
            if (System.Enum.IsDefined(typeof(Efi.Sdk.Channels), val))
            {
                result = val;
            }
        }

        return result;
    }

    public static string ToString(uint channel)
    {
        string result;

        if (IsIO(channel))
        {
            Efi.Sdk.Channels c = ToChannel(channel);

            result = $"IO[{ToIOIndex(channel)}]";
            // The channel name is appended only when the low bits resolve to a nonzero member.
            if (c != 0)
            {
                result += $"[{c}]";
            }
        }
        else
        {
            if (IsPredefined(channel))
            {
                if (ToChannel(channel) == 0)
                {
                    result = $"Inv[{channel:X}]";
                }
                else
                {
                    result = $"Ch[{ToChannel(channel)}]";
                }
            }
            else
            {
                if (IsExtended(channel))
                {
                    // Clears the two class bits and prints the remaining 30 bits in hex.
                    result = $"Ex[{channel & 0x3FFFFFFF:X}]";
                }
                else
                {
                    result = $"UnCls[{ToChannel(channel)}]";
                }
            }
        }

        // Strips the shared enum prefix from every label form.
        return result.Replace("HTL_CH_ID_", "");
    }
}
