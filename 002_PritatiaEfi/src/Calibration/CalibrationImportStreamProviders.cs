/*
 * Maps each module to the stream provider holding its calibration data. Controllers exposes the
 * keys.
 */
using Pritatia.Efi.IO;
using Pritatia.Efi.Objects;

using System.Collections.Generic;

namespace Pritatia.Efi.Calibration
{
    public class CalibrationImportStreamProviders : Dictionary<PritatiaModule, ICalibrationStreamProvider>
    {
        public IEnumerable<PritatiaModule> Controllers => Keys; // returns all PritatiaModules that this package contains

        /// <summary>
        /// Uses the dictionary indexer, so an unknown module throws KeyNotFoundException.
        /// </summary>
        public ICalibrationStreamProvider GetControllerCalibrationStream(PritatiaModule controller)
        {
            return this[controller];
        }
    }
}
