/*
 * Exposes a channel source's identifier and the product it belongs to.
 */
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Datalog.Charts
{
    public interface IChannelSource
    {
        DatalogChannelSourceIdentifier Id { get; }
        Products Product { get; }
    }
}
