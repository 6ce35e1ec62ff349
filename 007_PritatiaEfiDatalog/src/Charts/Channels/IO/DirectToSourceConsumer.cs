/*
 * Appends each written timestamp, converted to double, to the list passed in by the creator. That
 * list is shared rather than copied, so the caller's time collection grows directly.
 */
using Pritatia.Efi.Datalog.Charts.Channels;
using System.Collections.Generic;

namespace Pritatia.Efi.Datalog.Charts.Channels.IO {
    public class DirectToSourceConsumer: IChannelTimeSourceConsumer {
        
        List<double> _stampsReference;

        public DirectToSourceConsumer(List<double> timeCollection) {
            this._stampsReference = timeCollection;
        }

        public void Dispose() { }

        public void Write(long timestamp) {
            _stampsReference.Add((double)timestamp);
        }
    }
}
