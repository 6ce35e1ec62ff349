using System.IO;
using Pritatia.Efi.HTL.Events;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.HTL.Sessions
{
    /// <summary>
    /// One parameter event stream is available per parameter group.
    /// </summary>
    public interface ITuningSession
    {
        /// <summary>
        /// Provides an event stream (read only) that will send an event for any change to the parameters propagated from any Client instance.
        /// This includes changes from other tuning sessions.
        /// </summary>
        Stream GetParameterStream(ParameterGroups group);
    }
}
