using System.IO;
using Pritatia.Efi.IO;

namespace Pritatia.Efi.HTL.Protocol
{
    /// <summary>
    /// Constructs a strongly typed object based on the data passed in by a server before passing the object to the ProtocolMessageHandler
    /// </summary>
    internal class Reader : PritatiaObjectReader
    {
        /// <summary>
        /// Protocol objects are read in host byte order.
        /// </summary>
        internal Reader(Stream s) : base(s, PlatformTarget.Host)
        {
        }
    }
}
