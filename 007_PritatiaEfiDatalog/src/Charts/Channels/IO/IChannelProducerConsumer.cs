/*
 * Hands out per-channel consumers and finishes or cancels all of them.
 */
using System.Threading.Tasks;

namespace Pritatia.Efi.Datalog.Charts.Channels.IO;

public interface IChannelProducerConsumer
{
    Task Complete();

    void Cancel();

    IRawChannelConsumer FindConsumer(uint ch, DatalogChannelSourceIdentifier chSrcId,
        IRawChannelProvider provider);
}
