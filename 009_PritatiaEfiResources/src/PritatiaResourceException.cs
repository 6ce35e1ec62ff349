/*
 * Exception that hands an error code and a message to PritatiaSystemException, using the resource
 * code unless a subclass chooses another.
 */
using Pritatia.Efi;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Resources
{
    public class PritatiaResourceException : PritatiaSystemException
    {
        public PritatiaResourceException(string message) : base(Errors.RC_PRITATIA_RESOURCE /* 66536 */, message) { ; }

        /// <summary>
        /// Protected, so only subclasses can supply their own Errors code instead of
        /// RC_PRITATIA_RESOURCE.
        /// </summary>
        protected PritatiaResourceException(Errors err, string message) : base(err, message) { ; }        
    }
}
