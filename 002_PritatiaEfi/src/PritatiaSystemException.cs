/*
 * Carries a numeric error code alongside the message so failures can be matched to Efi.Sdk.Errors
 * members. Constructors without a code default to Unknown. ToString shows the member name when the
 * code is defined and the raw number otherwise.
 */
using System;

namespace Pritatia.Efi;

/// <summary>
/// Represents errors that occur during JALVORIA execution.
/// </summary>
public class PritatiaSystemException : Exception
{
    public uint PritatiaErrorCode { get; }

    public PritatiaSystemException() : this(Efi.Sdk.Errors.Unknown)
    {
    }

    public PritatiaSystemException(string message) : this(Efi.Sdk.Errors.Unknown, message)
    {
    }

    public PritatiaSystemException(string message, Exception inner) : this(Efi.Sdk.Errors.Unknown, message, inner)
    {
    }

    /// <summary>
    /// No message is passed to Exception, so Message holds the runtime's default text.
    /// </summary>
    public PritatiaSystemException(uint code)
    {
        PritatiaErrorCode = code;
    }

    public PritatiaSystemException(uint code, string message) : base(message)
    {
        PritatiaErrorCode = code;
    }

    public PritatiaSystemException(Efi.Sdk.Errors err) : this((uint)err)
    {
    }

    public PritatiaSystemException(Efi.Sdk.Errors err, string message) : base(message)
    {
        PritatiaErrorCode = (uint)err;
    }

    public PritatiaSystemException(Efi.Sdk.Errors err, string message, Exception inner) : base(message, inner)
    {
        PritatiaErrorCode = (uint)err;
    }

    public override string ToString()
    {
        string name = GetType().Name;

        // TryParse accepts any numeric string, so IsDefined makes the decision. A defined code
        // prints only the member name and leaves out Message.
        if (System.Enum.TryParse(PritatiaErrorCode.ToString(), out Efi.Sdk.Errors val))
        {
            if (System.Enum.IsDefined(typeof(Efi.Sdk.Errors), val))
            {
                return $"{name}({val})";
            }
        }

        return $"{name}({PritatiaErrorCode}:{Message})";
    }

    public string ToString(bool verbose)
    {
        if (!verbose)
        {
            return ToString();
        }

        string name = GetType().Name;

        if (System.Enum.TryParse(PritatiaErrorCode.ToString(), out Efi.Sdk.Errors val))
        {
            if (System.Enum.IsDefined(typeof(Efi.Sdk.Errors), val))
            {
                // The brackets stay empty when there is no inner exception.
                return $"{name} ({val}):{Message} [{InnerException?.Message}]";
            }
        }

        // Undefined codes print as Unknown followed by the number.
        return $"{name} (Unknown:{PritatiaErrorCode}):{Message} [{InnerException?.Message}]";
    }
}
