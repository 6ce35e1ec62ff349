/*
 * Exception for translation-layer failures, carrying an error code and message to the base system
 * exception.
 */
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.HTL;

/// <summary>
///     translation layer exception
/// </summary>
public class PritatiaTranslationLayerException : PritatiaSystemException
{
    /// <summary>
    /// Public callers cannot choose a code; it is always HtlUnknown.
    /// </summary>
    public PritatiaTranslationLayerException(string message) : base(Errors.HtlUnknown, message)
    {
    }

    /// <summary>
    /// Code inside the assembly supplies the specific error code.
    /// </summary>
    internal PritatiaTranslationLayerException(Errors err, string message) : base(err, message)
    {
    }
}
