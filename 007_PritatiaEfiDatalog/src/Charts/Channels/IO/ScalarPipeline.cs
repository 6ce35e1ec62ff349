/*
 * Writes each queued raw sample as a float after a Float header. Scalar providers get a
 * status-present header, and each of their samples is split into a value and a status. Other core
 * types are converted whole.
 */
using System;
using System.IO;
using System.Threading;
using Pritatia.Efi.IO;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Datalog.Charts.Channels.IO;

public class ScalarPipeline : ChannelPipeline
{
    protected ChannelStreamWriter _writer;
    
    public ScalarPipeline(uint ch, DatalogChannelSourceIdentifier chSrcId, 
        Stream outputStream, IRawChannelProvider provider, CancellationToken cancellationToken) : base(outputStream, provider,cancellationToken)
    {
        bool status = provider.CoreType == CoreTypes.Scalar;
        _writer = new ChannelStreamWriter(PritatiaUUID.Make(chSrcId.Product, chSrcId.Serial), chSrcId, ch, 
            TargetOutputStream, CoreTypes.Float,status);
    }

    protected override void TransformAndWrite(byte[] rawData)
    {
        if (Provider.CoreType == CoreTypes.Scalar)
        {
            int status = 0;
            // handle the status
            if (Provider.PlatformSource == PlatformTarget.ARM)
            {
                // Each 4-byte half is reversed on its own, so the float stays at offset 0 and the
                // status at offset 4. Reversing all 8 bytes would swap them.
                Array.Reverse(rawData, 0, 4);
                Array.Reverse(rawData, 4, 4);
            }

            // The value comes first, then the status, which is the order ScalarReader reads them
            // back.
            status = BitConverter.ToInt32(rawData, 4);
            float data = BitConverter.ToSingle(rawData, 0);
            _writer.Write(data);
            _writer.WriteStatus(status);
        }
        else
        {
            if (Provider.PlatformSource == PlatformTarget.ARM)
            {
                Array.Reverse(rawData);
            }

            float data = Convert.ToSingle(PritatiaBitConverter.ToCTS(rawData, Provider.CoreType));
            _writer.Write(data);
        }
    }
}
