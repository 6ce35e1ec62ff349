/*
 * Product identifier for a log's source, built from a UUID byte array or from a product and
 * serial.
 */
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Datalog;

public class LogSourceIdentifier : PritatiaProductIdentifier
{
    public LogSourceIdentifier(byte[] uuid) : base(uuid)
    {
    }

    public LogSourceIdentifier(Products product, ulong serial) : base(product, serial)
    {
    }
}
