/*
 * Converts each queued raw sample to a double and writes it after a header that declares Double
 * with no status.
 */
using System;
using System.IO;
using System.Threading;
using Pritatia.Efi.IO;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Datalog.Charts.Channels.IO;

/// <summary>
/// Writes every value as a double. No status follows a value, so the header declares none.
/// </summary>
public class DoublePipeline : ChannelPipeline
{
    protected ChannelStreamWriter _writer;
    
    public DoublePipeline(uint ch, DatalogChannelSourceIdentifier chSrcId,
        Stream outputStream, IRawChannelProvider provider, CancellationToken cancellationToken) : base(outputStream, provider,cancellationToken)
    {
        _writer = new ChannelStreamWriter(PritatiaUUID.Make(chSrcId.Product, chSrcId.Serial), chSrcId, ch, 
            TargetOutputStream, CoreTypes.Double, false);
    }

    protected override void TransformAndWrite(byte[] rawData)
    {
        if (Provider.PlatformSource == PlatformTarget.ARM)
        {
            // The array is the pipeline's own queued copy, so reversing it in place leaves the
            // producer's buffer untouched. The whole sample is treated as one big-endian value.
            Array.Reverse(rawData);
        }
        _writer.Write(Convert.ToDouble(PritatiaBitConverter.ToCTS(rawData, Provider.CoreType)));
    }
}
