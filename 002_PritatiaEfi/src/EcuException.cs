/*
 * Wraps an ECU response code in an exception whose message is a fixed prefix followed by the
 * code's name, and exposes the code as Error.
 */
using System;

namespace Pritatia.Efi;

public class EcuException : Exception
{
    const string EcuErrorMessage = "Ecu Response Code: ";

    public EcuErrorCodes Error { get; internal set; }

    public EcuException(EcuErrorCodes code) : base(EcuErrorMessage + code.ToString())
    {
        Error = code;
    }

    public override string ToString() => $"EcuException({Error.ToString()}):{Message}";
}
