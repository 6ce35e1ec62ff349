/*
 * Datalog exception that always carries the TranslationError code with the caller's message.
 */
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Datalog
{
    public class FailedRecordTranslation : DatalogException
    {
        public FailedRecordTranslation(string message)
        : base(Errors.TranslationError, message)
        {
        }
    }
}
