/*
 * Holds the default local named-pipe address of the HTL server.
 */
namespace Pritatia.Efi.HTL.Protocol 
{
    public class Constants
    {
        public const string DefaulHTLServerUriDescription = @"net.pipe://localhost/pritatia.efi.htl.server";
    }
}
