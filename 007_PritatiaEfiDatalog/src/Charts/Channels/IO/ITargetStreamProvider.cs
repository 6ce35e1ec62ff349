/*
 * Supplies output streams per source for timestamps, and per channel for values.
 */
using System.IO;

namespace Pritatia.Efi.Datalog.Charts.Channels.IO;

public interface ITargetStreamProvider
{
    Stream GetStreamFor(DatalogChannelSourceIdentifier chSrcId);

    Stream GetStreamFor(uint channel, DatalogChannelSourceIdentifier chSrcId);
}
