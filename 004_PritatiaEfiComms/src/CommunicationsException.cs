using System;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Comms
{
    public class CommunicationsException : PritatiaSystemException
    {
        /// <summary>
        /// Without an error code, falls back to Errors.CommsUnknown and no inner exception.
        /// </summary>
        public CommunicationsException(string message)
            : this(Errors.CommsUnknown, message, null)
        {
        }
        public CommunicationsException(Errors err, string message)
            : this(err, message, null)
        {
        }
        /// <summary>
        /// All constructors chain here; inner may be null.
        /// </summary>
        public CommunicationsException(Errors err, string message, Exception inner)
            : base(err, message, inner)
        {
        }
    }
}
