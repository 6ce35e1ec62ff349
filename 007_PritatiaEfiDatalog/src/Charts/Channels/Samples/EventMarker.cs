/*
 * Defines the marker sample base, which has a free-form Data payload and notes. Also defines an
 * event marker that stores a 16-bit value as its Data and shows that value in its text form.
 */
using Pritatia.Efi.Datalog.Charts.Channels;
using Pritatia.Efi.Db;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Datalog.Charts.Channels.Samples {
    public class EventMarker : MarkerSample {
        public EventMarker(ushort data) { Data = data; }

        public override string ToString() {
            return "Event Marker[" + Data + "]";
        }
    }
    public abstract class MarkerSample {
        public virtual object Data { get; set; }

        public string Notes { get; set; }

        public override string ToString()
        {
            return "Marker[" + Data + "]";
        }
    }
}
