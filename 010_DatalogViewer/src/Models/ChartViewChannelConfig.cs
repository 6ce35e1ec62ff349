/*
 * Adds a display name to a chart view channel. An instance is built either by copying an existing
 * view channel or from a channel id and the view that owns it.
 */
using Pritatia.Efi.Datalog.Charts.Views;

namespace DatalogViewer.Models
{
    public class ChartViewChannelConfig : ChartViewChannel
    {
        public ChartViewChannelConfig(ChartViewChannel viewChannel, string name) : base(viewChannel)
        {
            this.Name = name;
        }

        public ChartViewChannelConfig(uint id, string name, ChartView view) : base(id, view)
        {
            this.Name = name;
        }

        public string Name { get; set; }
    }
}
