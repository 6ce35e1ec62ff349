/*
 * Declares two exception types derived from PritatiaSystemException that add no members; each
 * constructor passes an Errors code and a message, and optionally an inner exception, to the
 * matching base constructor.
 */
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi
{
    public class MalformedPritatiaObjectException : PritatiaSystemException
    {
        public MalformedPritatiaObjectException(Errors err, string message) : base(err, message) { }
        public MalformedPritatiaObjectException(Errors err, string message, System.Exception inner) : base(err, message, inner) { }
    }

    public class SerializationException : PritatiaSystemException
    {
        public SerializationException(Errors err, string message) : base(err, message) { }
        public SerializationException(Errors err, string message, System.Exception inner) : base(err, message, inner) { }
    }
}
