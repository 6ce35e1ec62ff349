/*
 * Application-wide settable active tuner id and shared logger.
 */
namespace Pritatia.Efi
{
    public interface IPritatiaApplication
    {
        PritatiaUUID ActiveTunerId { get; set; }
        Logging.IPritatiaLogger Logger { get; }
    }
}
