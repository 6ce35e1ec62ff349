/*
 * Exception for the HTL area; outside callers always get Errors.HtlUnknown, while internal code
 * can choose a specific error.
 */
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.HTL
{
    public class HTLException : PritatiaSystemException
    {
        public HTLException(string message) : base(Errors.HtlUnknown, message)
        {
        }

        internal HTLException(Errors error, string message) : base(error, message)
        {
        }
    }
}
