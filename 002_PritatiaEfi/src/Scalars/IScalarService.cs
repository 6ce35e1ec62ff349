/*
 * Converts, offsets and formats scalar parameter values, using per-parameter unit and format
 * customizations on top of global defaults for each scalar type. It also lists supported units and
 * unit classes.
 */
using Pritatia.Efi.Resources;
using Pritatia.Efi.Sdk;
using System.Collections.Generic;

namespace Pritatia.Efi.Scalars;

public interface IScalarService : IPritatiaProperties<ScalarProperties>
{
  IEnumerable<UnitItem> GetSupportedUnits(ScalarTypes scalarType);

  IEnumerable<UnitClassItem> GetUnitTypes();

  UnitItem GetUnitItem(Parameters paramId);

  UnitItem GetUnitItem(ScalarUnits unit);

  IEnumerable<KeyValuePair<ScalarTypes, ScalarUnits>> GetGlobalTypes();

  void SetUnitTypeDefaults(IEnumerable<KeyValuePair<ScalarTypes, ScalarUnits>> pairs);

  bool IsAnyParameterUnitCustomized(ScalarTypes scalarType);

  /// <summary>
  /// Clears the customizations for one scalar type, adding to the two inherited ClearCustomizations
  /// overloads.
  /// </summary>
  void ClearCustomizations(ScalarTypes scalarType);

  ScalarUnits GetCustomUnits(Parameters paramId, ScalarUnits defaultUnit);

  string GetCustomFormat(Parameters paramId, string defaultFormat);

  void SetScalarUnits(Parameters paramId, ScalarUnits units);

  void SetScalarFormat(Parameters paramId, string format);

  /// <summary>
  /// Returns the formatted text and passes the converted value back through the out parameter.
  /// </summary>
  string Format(Parameters paramId, object ecuValue, out object convertedValue);

  /// <summary>
  /// Returns the format string and both source and target units through out parameters.
  /// </summary>
  string GetScalarFormatString(
    Parameters paramId,
    out ScalarUnits fromUnit,
    out ScalarUnits targetUnit);

  float Offset(float value, string offsetType, float offsetValue);

  /// <summary>
  /// A float argument binds to this overload and a uint argument to the next; any other type falls
  /// to the object overload.
  /// </summary>
  float Convert(float value, ScalarUnits fromUnit, ScalarUnits toUnit);

  uint Convert(uint value, ScalarUnits fromUnit, ScalarUnits toUnit);

  object Convert(object value, ScalarUnits fromUnit, ScalarUnits toUnit);
}
