/*
 * Lists pin functions, sensors filtered by scalar type or by pin function, and unit classes as
 * enumeration values, and returns one sensor's details or a curve as two float sequences.
 */
using Pritatia.Efi.Sdk;
using System;
using System.Collections.Generic;

namespace Pritatia.Efi.Database.Sensor
{
    public interface ISensorService
    {
        IEnumerable<IEnumerationValue> GetPinFunctions();
        IEnumerable<IEnumerationValue> GetSensors(Sdk.ScalarTypes scalarType);
        IEnumerable<IEnumerationValue> GetSensors(Sdk.PinFunctions pinFunction);
        Sensor GetSensor(IEnumerationValue sensor);
        Tuple<IEnumerable<float>, IEnumerable<float>> GetSensorCurve(Sdk.Sensors sensor);
        IEnumerable<IEnumerationValue> GetUnitClasses();
    }
}
