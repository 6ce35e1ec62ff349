/*
 * Supplies concrete channel sources: scalar sources with float samples for built-in, math and
 * datalog channels, and a marker source with MarkerSample items.
 */
using Pritatia.Efi.Datalog.Charts.Channels;
using Pritatia.Efi.Datalog.Charts.Channels.Samples;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Datalog.Charts
{
    public class ScalarBuiltInSource : ScalarChannelSource
    {
        public ScalarBuiltInSource(Products product) 
            : this(product, new SerialNumber(0ul))
        {
        }

        /// <summary>
        /// Passes a null parent, so Log starts null; the identifier's Major, Minor, RecordId and
        /// Index are 0.
        /// </summary>
        public ScalarBuiltInSource(Products product, SerialNumber serial)
            : base(new DatalogChannelSourceIdentifier(product, serial), null)
        {
        }

        public override string ToString()
        {
            return $"scldbsrc:{Id},{Product}";
        }
    }

    public class MarkerChannelSource : ChannelSource<MarkerSample>
    {

        /// <summary>
        /// The identifier carries only the product, with the serial and all other fields at 0.
        /// </summary>
        public MarkerChannelSource(Products product, ChartData parent)
            : base(new DatalogChannelSourceIdentifier(product), parent)
        {
        }
    }

    public class MathChannelSource : ScalarChannelSource
    {
        public MathChannelSource(Products product, System.Collections.Generic.List<double> timeAxis, ChartData parent)
            : base(new DatalogChannelSourceIdentifier(product), parent)
        {
        }
    }

    public class ScalarDatalogSource : ScalarChannelSource
    {
        public ScalarDatalogSource(DatalogChannelSourceIdentifier id, ChartData parent) : base(id, parent)
        {
        }

        public ScalarDatalogSource(DatalogChannelSourceIdentifier id, ChannelInfo srcInfo, ChartData parent)
            : this(id, parent)

        {
            // Replaces the version built from the identifier's major and minor with the full
            // firmware version of srcInfo's source.
            Version = srcInfo.Source.FirmwareVersion;
        }

        /// <summary>
        /// Unlike the base override, shows only the product and version.
        /// </summary>
        public override string ToString() => Product.ToString() + " " + Version.ToString();
    }

    public class ScalarChannelSource : ChannelSource<float>
    {
        public ScalarChannelSource(DatalogChannelSourceIdentifier id, ChartData parent)
            : base(id, parent)
        {
        }

        public override string ToString() => $"sclsrc:{Id},{Product},{Version}";
    }
}
