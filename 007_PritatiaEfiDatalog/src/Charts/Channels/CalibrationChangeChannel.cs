/*
 * Marker channel created from a MarkerChannelSource parent; it adds nothing to its base except
 * returning the fixed text "CalCh:" from ToString.
 */
using Pritatia.Efi.Resources;
using Pritatia.Efi.Sdk;
using Pritatia.Efi.Datalog.Charts.Preferences;

namespace Pritatia.Efi.Datalog.Charts.Channels
{
    public class CalibrationChangeChannel : MarkerChannel
    {
        public CalibrationChangeChannel(MarkerChannelSource parent) : base(parent) { }
        public override string ToString()
        {
            return "CalCh:";
        }
    }
}
