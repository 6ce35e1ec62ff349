/*
 * A system exception whose code is always Unknown, with the usual empty, message and
 * message-plus-inner constructors.
 */
using System;

namespace Pritatia.Efi;

public class PritatiaUnknownException : PritatiaSystemException
{
    public PritatiaUnknownException() : base(Efi.Sdk.Errors.Unknown)
    {
    }

    public PritatiaUnknownException(string message) : base(Efi.Sdk.Errors.Unknown, message)
    {
    }

    public PritatiaUnknownException(string message, Exception inner) : base(Efi.Sdk.Errors.Unknown, message, inner)
    {
    }
}
