using System.Windows.Media;

using Pritatia.Efi.Resources;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Datalog.Charts.Channels
{
    /// <summary>
    ///  Enumerated value with resolved attributes
    /// </summary>
    public class ChannelStatus
    {
        /// <summary>
        /// Colour, tooltip and label are copied once from the resource, so later changes to the
        /// resource do not show here.
        /// </summary>
        internal ChannelStatus(long time, uint statusValue, StatusResource resource)
        {
            Time = time;
            Value = statusValue;
            Color = resource.Color;
            ToolTip = resource.Tooltip;
            Label = resource.Label;
        }
        /// <summary>
        /// Row number of datalog / time base
        /// </summary>
        public long Time { get; }

        /// <summary>
        /// Enumerated integer value
        /// </summary>
        public uint Value { get; }

        public System.Windows.Media.Color Color { get; }

        /// <summary>
        /// Unlike the other values the label can be replaced after construction.
        /// </summary>
        public string Label { get; set; }

        public string ToolTip { get; }

        /// <summary>
        /// Readable representation of the object
        /// </summary>
        public override string ToString()
        {
            return string.Format("chstat<{0}>tool[{1}]@{2}", Value, ToolTip, Time);
        }
    }
}
