/*
 * Channel identifier built from a charts source's product and serial, with its record id narrowed
 * to one byte.
 */
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Datalog;

public class
    DatalogChannelIdentifier : ChannelIdentifier
{ 
    public DatalogChannelIdentifier(Charts.DatalogChannelSourceIdentifier source, uint channel):
        base(source.Product, source.Serial, channel, (byte)source.RecordId)
    {
    }
}
