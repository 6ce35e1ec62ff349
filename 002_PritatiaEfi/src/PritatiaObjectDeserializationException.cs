/*
 * Signals a failed object deserialization. The message-only constructor uses the ObjDeserialize
 * code, and the other accepts any code.
 */
namespace Pritatia.Efi;

public class PritatiaObjectDeserializationException : MalformedPritatiaObjectException
{
    public PritatiaObjectDeserializationException(string message) : base(Efi.Sdk.Errors.ObjDeserialize, message)
    {
    }

    public PritatiaObjectDeserializationException(Efi.Sdk.Errors err, string message) : base(err, message)
    {
    }
}
