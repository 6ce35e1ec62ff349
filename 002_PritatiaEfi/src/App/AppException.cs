/*
 * Application error types, each tied to one Sdk.Errors code: the base type reports AppUnknown, and
 * the two subclasses report AppSeekRequired and AppConstraint through the protected constructor.
 */
using Pritatia.Efi.Sdk;
namespace Pritatia.Efi.App
{
    public class AppException : PritatiaSystemException
    {
        public AppException() : base(Errors.AppUnknown) { }
        protected AppException(Errors error) : base(error) { }
    }

    public class AppSeekRequiredException : AppException
    {
        public AppSeekRequiredException(string message) : base(Errors.AppSeekRequired)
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
