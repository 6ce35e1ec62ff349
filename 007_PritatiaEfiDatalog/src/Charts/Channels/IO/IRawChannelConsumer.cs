/*
 * Receives raw channel bytes and holds its paired time source.
 */
namespace Pritatia.Efi.Datalog.Charts.Channels.IO;

public interface IRawChannelConsumer
{
    IChannelTimeSourceConsumer TimeSource { get; set; }

    void Write(byte[] buffer, int offset, int length);
}
