/*
 * A calibration revision stored in tblSnapshots, built from a calibration's id, from another
 * snapshot, or from an id with name and description.
 */
using Pritatia.Efi.Database;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Sdk;
using System.Collections.Generic;

namespace Pritatia.Efi.Calibration
{
    public class Snapshot : CalibrationRevision, IDbSingleTableObjectMapping
    {
        internal Dictionary<ParameterGroups, string> _icfs;
        public static string TableSource = "tblSnapshots";

        public Snapshot() { }
        public Snapshot(Objects.Calibration cal) : base(cal.Id) { }
        public Snapshot(Snapshot snapshot) : base(snapshot) { }

        public Snapshot(PritatiaUUID calId, string name, string description = null) : base(calId, name, description) { }
        public string Table => TableSource;

        /// <summary>
        /// Returns the internal dictionary itself; no constructor here fills it, so it is null
        /// until code in the assembly assigns _icfs.
        /// </summary>
        public Dictionary<ParameterGroups, string> IcfHashes => _icfs;
    }
}
