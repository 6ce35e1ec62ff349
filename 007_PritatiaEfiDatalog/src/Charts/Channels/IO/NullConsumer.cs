namespace Pritatia.Efi.Datalog.Charts.Channels.IO;

/// <summary>
/// Null for converters that declare an encoder but don't need one (bland decoders)
/// </summary>
public class NullConsumer : IRawChannelConsumer, IChannelTimeSourceConsumer
{
    /// <summary>
    /// Acts as its own time source, so callers can write timestamps without a null check.
    /// </summary>
    public NullConsumer()
    {
        TimeSource = this;
    }

    public IChannelTimeSourceConsumer TimeSource { get; set; }

    public void Dispose(){}
    public void Write(byte[] buffer, int offset, int length){}
    public void Write(long timestamp){}
}
