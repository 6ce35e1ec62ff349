/*
 * Links a master calibration, a controller and a calibration, each with its revision, as one row
 * of tblMasterCalibrationCalibrations. Every constructor ends in the five-argument one that sets
 * all five columns.
 */
using Efi = Pritatia.Efi;
namespace Pritatia.Efi.Database.Objects
{
    public class DbCalibrationControllerMap : IDbSingleTableObjectMapping
    {
        #region Constructors
        /// <summary>
        /// Takes the ids and revisions from two snapshots: the master's become MasterId and
        /// RevisionId, and the calibration's become CalId and CalibrationRevisionId.
        /// </summary>
        public DbCalibrationControllerMap(Calibration.CalibrationRevision masterSnapshot, Calibration.CalibrationRevision calSnapshot, PritatiaUUID controller)
            : this(masterSnapshot.CalibrationId, controller, calSnapshot.CalibrationId, masterSnapshot.RevisionId, calSnapshot.RevisionId)
        {
        }

        public DbCalibrationControllerMap(PritatiaUUID master, PritatiaUUID controller, PritatiaUUID cal, long master_rev, long calibration_rev)
        {
            MasterId = master;
            ControllerId = controller;
            CalId = cal;
            RevisionId = master_rev;
            CalibrationRevisionId = calibration_rev;
        }

        /// <summary>
        /// Records only the master and the controller; the calibration id is PritatiaUUID.Empty and
        /// both revisions are 0.
        /// </summary>
        public DbCalibrationControllerMap(PritatiaUUID master, PritatiaUUID controller)
        : this(master, controller, PritatiaUUID.Empty, 0, 0)
        {
        }
        #endregion

        #region IDbObject
        public string Table => "tblMasterCalibrationCalibrations";
        #endregion

        #region ORM
        [DbFieldName("master_uid")]
        public PritatiaUUID MasterId { get; set; }
        [DbFieldName("calibration_uid")]
        public PritatiaUUID CalId { get; set; }
        [DbFieldName("controller_uid")]
        public PritatiaUUID ControllerId { get; set; }
        /// <summary>
        /// Holds the master's revision; the calibration's own revision is in CalibrationRevisionId.
        /// </summary>
        [DbFieldName("revision_id")]
        public long RevisionId { get; set; }
        [DbFieldName("calibration_revision_id")]
        public long CalibrationRevisionId { get; set; }
        #endregion
    }
}
