/*
 * Answers sensor and pin-function lookups by running SQL on the product database and letting
 * DeserializeAll map each row to an EnumerationValue or a Sensor. Both sensor lookups reuse one
 * base query that joins each sensor to its unit, scalar type and format, so each Sensor also gets
 * suffix and format. A where clause is appended for each call.
 */
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.Sdk;
using System.Collections.Generic;

namespace Pritatia.Efi.Database.Sensor
{
    public class DbSensorService : ISensorService
    {
        private PritatiaProductDb _productDb;
        /// <summary>
        /// Being inner joins, these drop any sensor whose unit, type or format row is missing.
        /// </summary>
        private const string SensorBaseQuery = "select s.*, u.suffix, f.format from luSensors s join tblScalarUnits u on s.unitId = u.id join luScalarTypes t on t.id = u.type join luFormats f on f.id = u.formatId ";

        public DbSensorService(PritatiaProductDb productDb)
        {
            _productDb = productDb;
        }

        public IEnumerable<IEnumerationValue> GetPinFunctions()
        {
            return _productDb.DeserializeAll<EnumerationValue>("select id, description from luPinFunctions order by position;");
        }

        /// <summary>
        /// Returns the argument only if it already is a Sensor; anything else throws
        /// NotSupportedException, and no database lookup is made.
        /// </summary>
        public Database.Sensor.Sensor GetSensor(IEnumerationValue sensor)
        {
            if (sensor is Database.Sensor.Sensor sens)
                return sens;
            else
                throw new System.NotSupportedException();
        }

        public System.Tuple<IEnumerable<float>, IEnumerable<float>> GetSensorCurve(Sensors sensor)
        {
            throw new System.NotSupportedException();
        }

        public IEnumerable<IEnumerationValue> GetSensors(ScalarTypes scalarType)
        {
            // The enum's integer value goes straight into the SQL, for example a ScalarTypes value
            // of 2 gives "where t.id == 2".
            string query = $"{SensorBaseQuery} where t.id == {(int)scalarType};";
            return _productDb.DeserializeAll<Database.Sensor.Sensor>(query);
        }

        public IEnumerable<IEnumerationValue> GetSensors(PinFunctions pinFunction)
        {
            string query = $"{SensorBaseQuery} where s.functionId == {(int)pinFunction};";
            // Filters on the sensor's own functionId column rather than on the joined type.
            return _productDb.DeserializeAll<Sensor>(query);
        }

        public IEnumerable<IEnumerationValue> GetUnitClasses()
        {
            string query = "select * from luScalarTypes";
            return _productDb.DeserializeAll<EnumerationValue>(query);
        }
    }
}
