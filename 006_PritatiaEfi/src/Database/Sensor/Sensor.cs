/*
 * Maps one sensor row of luSensors, plus the suffix and format columns joined in by the sensor
 * service queries. It acts as an enumeration value whose text is its description.
 */
namespace Pritatia.Efi.Database.Sensor
{
    public class Sensor : IDbSingleTableObjectMapping, IEnumerationValue
    {
        #region Constants
        public const string TableSource = "luSensors";
        #endregion
        #region IDbObject
        public string Table { get { return TableSource; } }
        #endregion

        #region ORM
        [DbInsertOnlyField(true)]
        [DbFieldName("id")]
        public long Id { get; set; }

        [DbFieldName("description")]
        public string Description { get; set; }

        [DbFieldName("unitId")]
        public Sdk.ScalarUnits Unit { get; set; }

        [DbFieldName("suffix")]
        public string Units { get; set; }

        [DbFieldName("functionId")]
        public Sdk.PinFunctions Function { get; set; }

        /// <summary>
        /// Filled from the format column of the joined luFormats row, not from luSensors.
        /// </summary>
        [DbFieldName("format")]
        public string DefaultPrecision { get; set; }
        #endregion
        public override string ToString()
        {
            return Description;
        }
    }
}
