/*
 * Describes a raw channel: its id, value type and source platform.
 */
using Pritatia.Efi.IO;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Datalog.Charts.Channels.IO;

public interface IRawChannelProvider
{
    uint Channel { get; }

    CoreTypes CoreType { get; }

    PlatformTarget PlatformSource { get; }
}
