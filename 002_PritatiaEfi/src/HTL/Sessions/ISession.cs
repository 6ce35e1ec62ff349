using System.IO;
using Pritatia.Efi.HTL.Events;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.HTL.Sessions
{
    /// <summary>
    /// The common session handle; End closes it and returns whether that succeeded.
    /// </summary>
    public interface ISession
    {
        SessionInformation Information { get; }

        /// <summary>
        /// A stream of events for this session object
        /// </summary>
        Stream EventSourceStream { get; }

        /// <summary>
        /// Ends the session gracefully 
        /// </summary>
        bool End();
    }

}
