/*
 * A revision of a master calibration stored in tblMasterCalibrationSnapshots with an automatic row
 * id; the constructors take the master id, optionally name and description, or copy them from a
 * MasterCalibration.
 */
using Pritatia.Efi.Database;
using Pritatia.Efi.Logging;

namespace Pritatia.Efi.Calibration
{
    public class MasterSnapshot :CalibrationRevision, IDbSingleTableObjectMapping, IPritatiaAutoRowId
    {
        public static string TableSource = "tblMasterCalibrationSnapshots";
        public string Table => TableSource;
        public MasterSnapshot() { }
        public MasterSnapshot(PritatiaUUID masterId)
        {
            CalibrationId = masterId;
            Timestamp = 0;
        }

        public MasterSnapshot(MasterCalibration masterCal) :base(masterCal.Id, masterCal.Name, masterCal.Description)
        {
            Timestamp = 0;
        }

        public MasterSnapshot(PritatiaUUID masterId, string name, string description = null):base(masterId,name,description) { }
    }

}
