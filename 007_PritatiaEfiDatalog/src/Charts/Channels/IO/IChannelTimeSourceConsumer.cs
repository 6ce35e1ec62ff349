/*
 * A disposable sink that receives one timestamp per write.
 */
using System;

namespace Pritatia.Efi.Datalog.Charts.Channels.IO;

public interface IChannelTimeSourceConsumer : IDisposable
{
    void Write(long timestamp);
}
