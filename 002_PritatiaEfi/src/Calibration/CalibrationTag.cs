/*
 * Row mapping for tblTagCalibration that links a calibration uuid to a tag id and an optional
 * master snapshot. ToString prints all three values.
 */
using Pritatia.Efi.Database;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Calibration
{
    public class CalibrationTag : IDbSingleTableObjectMapping
    {
        public CalibrationTag()
        {
        }

        [DbInsertOnlyField]
        [DbFieldName("uuid")]
        public PritatiaUUID Id { get; set; }
        [DbFieldName("tag_id")]
        public PritatiaUUID Tag_Id { get; set; }
        [DbFieldName("mastersnapshot_id")]
        public long? MasterSnapshot_Id { get; set; }

        public string Table => "tblTagCalibration";

        public override string ToString()
        {
            return $"{Id}: {Tag_Id}, {MasterSnapshot_Id}";
        }
    }
}
