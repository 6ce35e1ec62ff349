/*
 * Exception types for application-level failures, each passing a fixed Errors code to
 * PritatiaSystemException; the parameterless form uses the general application error and the
 * subclasses choose their own code.
 */
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Apps
{
    public class AppException : PritatiaSystemException
    {
        public AppException() : base(Errors.ApplicationGeneralError)
        {

        }
        protected AppException(Errors error) : base(error)
        {
        }
    }


    public class AppSeekRequiredException : AppException
    {
        public AppSeekRequiredException(string message) : base(Errors.AppSeekIsRequired)
        {

        }
    }

    public class AppContraintException : AppException
    {
        public AppContraintException(string message) : base(Errors.AppConstraint)
        {

        }
    }
}
