/*
 * Datalog exception that passes an Errors code and message to the base system exception.
 */
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Datalog
{
    public class DatalogException : PritatiaSystemException
    {
        /// <summary>
        /// When only a message is given, the error code defaults to NotSupported.
        /// </summary>
        public DatalogException(string msg) : base(Errors.NotSupported, msg)
        {
        }

        public DatalogException(Errors err, string msg) : base(err, msg)
        {
        }
    }
}
