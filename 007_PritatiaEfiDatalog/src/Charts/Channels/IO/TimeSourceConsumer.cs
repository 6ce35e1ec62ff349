/*
 * Writes a source's timestamps to their own stream after a time-series header. Dispose disposes
 * the underlying stream, then the writer, and clears it, so a repeated Dispose does nothing.
 */
using System;
using System.IO;

namespace Pritatia.Efi.Datalog.Charts.Channels.IO;

public class TimeSourceConsumer : IChannelTimeSourceConsumer
{
    private ChannelStreamWriter _writer;
    
    internal TimeSourceConsumer(DatalogChannelSourceIdentifier id, 
        Stream outStream)
    {
        PritatiaUUID uuid = PritatiaUUID.Make(id.Product, id.Serial);
        _writer = new ChannelStreamWriter(uuid,id, outStream);
    }
    
    public void Dispose()
    {
        if (_writer != null)
        {
            _writer.BaseStream.Dispose();
            _writer.Dispose();
            _writer = null;
        }
    }

    public void Write(long timestamp)
    {
        _writer.Write(BitConverter.GetBytes(timestamp));
    }
}
