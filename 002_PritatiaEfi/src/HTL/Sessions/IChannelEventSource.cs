/*
 * Event contract for channel data. It covers a value with its status for each channel, a
 * status-only change for a channel, and real-time-clock updates carrying a 64-bit value.
 */
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.HTL.Sessions
{
    public delegate void ChannelUpdateHandler(Sdk.Channels channelId, float value, uint status);

    public delegate void ChannelStatusChangedHandler(Sdk.Channels channelId, uint status);

    public interface IChannelEventSource
    {
        event ChannelUpdateHandler ChannelUpdate;
        event ChannelStatusChangedHandler ChannelStatus;
        event RtcUpdateHandler RtcUpdate;
    }
}
