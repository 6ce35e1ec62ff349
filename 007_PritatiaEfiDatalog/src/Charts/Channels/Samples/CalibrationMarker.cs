/*
 * A marker sample that carries a parameter reference and a flag saying whether a translation is
 * available.
 */
using Pritatia.Efi.Datalog.Charts.Channels;
using Pritatia.Efi.Db;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Datalog.Charts.Channels.Samples {
    public class CalibrationMarker : MarkerSample {
        public Parameters Parameter { get; set; }
        public bool TranslationAvailable { get; set; }
    }
}
