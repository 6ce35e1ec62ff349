/*
 * Host application contract: a logger and a settable active tuner id.
 */
using Pritatia.Efi.Logging;

namespace Pritatia.Efi.Apps
{
    public interface IPritatiaApplication  
    {
         PritatiaUUID ActiveTunerId { get; set; }

        IPritatiaLogger Logger { get; }

    }
}
