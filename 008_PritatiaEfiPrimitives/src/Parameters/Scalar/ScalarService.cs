/*
 * Works out how scalar parameters are displayed and converted. A parameter's base unit, precision
 * and display text come from the product database. The user database holds per-parameter overrides
 * in tblScalarProperties and one setting string of default units per unit class.
 * GetScalarFormatString merges these sources into a composite format string plus source and target
 * units, and Format converts the raw value with those units before formatting it. Numeric
 * conversion maps ScalarTypes and ScalarUnits onto UnitsNet quantities and units by name, and
 * routes inches of mercury through PSI.
 */
using Pritatia.Efi.Database;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Resources;
using Pritatia.Efi.Scalars;
using Pritatia.Efi.Sdk;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using UnitsNet;

namespace Pritatia.Efi.Primitives.Parameters.Scalar
{
    using Parameters = Pritatia.Efi.Sdk.Parameters;
    using Enum = System.Enum;

    public class ScalarService : Efi.Scalars.IScalarService, IPritatiaProperties<ScalarProperties>
    {
        /// <summary>
        /// Product database queried for parameters, units, formats and unit classes by the query
        /// constants below.
        /// </summary>
        protected readonly PritatiaProductDb _productDb;
        /// <summary>
        /// User database holding per-parameter overrides and the unit-class default setting; the
        /// overrides are read through Deserialize and written through SerializeProperty.
        /// </summary>
        protected readonly PritatiaUserDb _userDb;
        protected readonly IPritatiaLogger _logger;

        private const string FormatLookupFormat = "select format from tblScalarUnits u join luFormats f on u.formatId = f.id where u.id = {0};";

        /// <summary>
        /// Selects the ids of the parameters whose unit belongs to the unit class filled in as {0};
        /// GetParameterIdsOf uses it.
        /// </summary>
        private const string UnitClassListQueryFormat = "select parameterId from tblScalarParameters p \r\n" +
                                                        "                                                    join tblScalarUnits u on p.unitId = u.id\r\n" +
                                                        "                                                    where u.type = {0};";

        /// <summary>
        /// Reads one unit row, with its format, for the unit id filled in as {0};
        /// GetUnitItem(ScalarUnits) uses it.
        /// </summary>
        private const string LookupUnitInfoQueryFormat = "select u.id, u.description, u.prefix, u.suffix, u.type, f.format from tblScalarUnits u \r\n" +
                                    "                                                    join luFormats f on u.formatId = f.id \r\n" +
                                    "                                                    where u.id = {0}";

        /// <summary>
        /// Lists every unit of the unit class filled in as {0}, for GetSupportedUnits.
        /// </summary>
        private const string UnitLookupFormat = "select u.id, u.description, u.suffix, u.type, f.format from tblScalarUnits u \r\n" +
                                    "                                            join luScalarTypes t on u.type = t.id \r\n" +
                                    "                                            join luFormats f on u.formatId = f.id\r\n" +
                                    "                                            where t.id = {0};";

        /// <summary>
        /// Lists unit classes other than id 0, sorted by position; a missing defaultFormatId is
        /// treated as 0 for the join, and the format column is returned under the alias precision.
        /// </summary>
        private const string UnitClassLookup = "select t.id, t.description, format as precision from luScalarTypes t \r\n" +
                                            "                                            join luFormats f on ifnull(defaultFormatId, 0) = f.id where t.id <> 0 order by position;";

        /// <summary>
        /// Key of the user-db setting row that stores the unit-class defaults as "Type,Unit|"
        /// pairs.
        /// </summary>
        private const string UserScalarUnitCustomizationsKey = "usr.pref.cust.unit";
        /// <summary>
        /// Holds the most recent unit-class map; each read of UserBuldUnitsDict replaces it, and so
        /// does SetUnitTypeDefaults.
        /// </summary>
        private Dictionary<ScalarTypes, ScalarUnits>? _userSelectedUnitDict;
        public ScalarService(PritatiaProductDb productDb, PritatiaUserDb userDb, IPritatiaLogger logger)
        {
            _productDb = productDb;
            _userDb = userDb;
            _logger = DebugLogger.SafeLogger(logger);
        }
        /// <summary>
        /// A stored override wins; without one, a unit-class default is turned into a
        /// customization, e.g. a class mapped to unit U yields ScalarProperties(paramId, U, the
        /// parameter's precision).
        /// </summary>
        public ScalarProperties? GetCustomizations(Parameters paramId)
        {
            // With no user database the result is null, so only the unit-class fallback below can
            // produce a value.
            var result = _userDb?.Deserialize<ScalarProperties>(paramId);
            if (result == null)
            {
                var unitItem = GetUnitItem(paramId);
                // Each use of UserBuldUnitsDict reads and parses the setting again, so ContainsKey
                // and the indexer below each do their own read.
                if (unitItem != null && UserBuldUnitsDict.ContainsKey(unitItem.Type))
                {
                    ScalarUnits typesDesignatedUnit = UserBuldUnitsDict[unitItem.Type];
                    // Number stands for "no unit" and is never turned into a customization.
                    if (typesDesignatedUnit != ScalarUnits.Number)
                    {
                        result = new ScalarProperties(paramId, typesDesignatedUnit, unitItem.Precision);
                    }
                }
            }
            else if (result.Parameter == Efi.Sdk.Parameters.NONE || (result.Units.HasValue && result.Units.Value == ScalarUnits.Number))
            {
                // A stored record with no parameter or with Number as its unit is deleted and
                // treated as missing, so later calls fall back to the unit-class default.
                _logger.Warning($"Invalid scalar customization {result.Parameter}:{result.Units}");
                ClearCustomizations(paramId);
                result = null;
            }
            return result;
        }
        /// <summary>
        /// Returns null when no customization applies; otherwise it returns Efi.Utility.GetString
        /// of the stored format and defaultFormat.
        /// </summary>
        public string? GetCustomFormat(Parameters paramId, string defaultFormat)
        {
            var customizations = GetCustomizations(paramId);
            return customizations == null ? null : Efi.Utility.GetString(customizations.Format, defaultFormat);
        }
        public ScalarUnits GetCustomUnits(Parameters paramId, ScalarUnits defaultUnit)
        {
            var customizations = GetCustomizations(paramId);
            // Falls back to defaultUnit both when there is no customization and when the
            // customization has a format but no unit.
            return customizations == null ? defaultUnit : customizations.Units ?? defaultUnit;
        }
        public void SetScalarFormat(Parameters paramId, string format)
        {
            var props = new ScalarProperties(paramId) { Format = format };
            // Only the Format property is named for serialization, so this call does not pass
            // Units along.
            _userDb?.SerializeProperty(props, nameof(ScalarProperties.Format), true);
        }
        public void SetScalarUnits(Parameters paramId, ScalarUnits units)
        {
            var props = new ScalarProperties(paramId) { Units = units };
            _userDb?.SerializeProperty(props, nameof(ScalarProperties.Units), true);
        }
        /// <summary>
        /// Delete failures are logged and swallowed, so callers such as SetUnitTypeDefaults go on
        /// with their later steps.
        /// </summary>
        private void DoDelete(string statement)
        {
            try
            {
                _userDb?.Delete(statement);
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to clear customizations: " + statement + ": " + ex.Message);
            }
        }
        public void ClearCustomizations()
        {
            DoDelete($"Delete from tblScalarProperties");
            // An empty pair list writes an empty setting string and empties the cached map, which
            // removes every unit-class default.
            SetUnitTypeDefaults(Enumerable.Empty<KeyValuePair<ScalarTypes, ScalarUnits>>());
        }
        public void ClearCustomizations(Parameters paramId)
        {
            DoDelete($"Delete from tblScalarProperties where parameter_Id = {(int)paramId}");
        }

        /// <summary>
        /// Asks for the ids joined by commas inside parentheses, so the result can follow "in" in
        /// the delete and count statements.
        /// </summary>
        private string GetParameterIdsOf(ScalarTypes scalarType)
        {
            return _productDb.ToString(string.Format(UnitClassListQueryFormat, (int)scalarType), ',', "(", ")");
        }
        /// <summary>
        /// A failure of the product-db id query is logged here; a failed delete is logged inside
        /// DoDelete.
        /// </summary>
        public void ClearCustomizations(ScalarTypes scalarType)
        {
            try
            {
                var paramIds = GetParameterIdsOf(scalarType);
                DoDelete($"Delete from tblScalarProperties where parameter_Id in {paramIds};");
            }
            catch (Exception ex)
            {
                _logger.Error($"Clearing properties for unit class {scalarType}: {ex.Message}");
            }
        }
        /// <summary>
        /// Percent modes use the absolute offset, e.g. value 200 with "+%" 10 gives 200 + 2000/100
        /// = 220, and "-%" -10 gives 180. An unknown offsetType returns the value unchanged, and
        /// "/" by 0 gives float infinity or NaN instead of throwing.
        /// </summary>
        public float Offset(float value, string offsetType, float offsetValue)
        {
            switch (offsetType)
            {
                case "+%":
                    offsetValue = Math.Abs(offsetValue);
                    return value + ((value * offsetValue) / 100f);
                case "-%":
                    offsetValue = Math.Abs(offsetValue);
                    return value - ((value * offsetValue) / 100f);
                case "+":
                    return value + offsetValue;
                case "-":
                    return value - offsetValue;
                case "*":
                    return value * offsetValue;
                case "/":
                    return value / offsetValue;
                default:
                    return value;
            }
        }
        /// <summary>
        /// Returns true only when UnitsNet resolved both units; the target class comes from the
        /// product db row of toUnit.
        /// </summary>
        protected bool TryConvert(float value, ScalarUnits fromUnit, ScalarUnits toUnit, out float convertedValue, out ScalarTypes targetPritatiaType)
        {
            targetPritatiaType = ScalarTypes.Undefined;
            convertedValue = value;

            // Same-unit calls succeed without a database lookup, and targetPritatiaType stays
            // Undefined.
            if (fromUnit == toUnit)
            {
                return true;
            }
            var conversionOccurred = false;
            targetPritatiaType = GetUnitType(toUnit);
            if (targetPritatiaType == ScalarTypes.Undefined)
            {
                return false;
            }

            var fixedFrom = fromUnit;
            var fixedTo = toUnit;
            if (fromUnit == ScalarUnits.InchOfMercury)
            {
                fixedFrom = ScalarUnits.PoundForcePerSquareInch;
                // Scale inches of mercury to PSI (0.4911542 psi per inHg) and shift them onto an
                // absolute PSI scale by adding one standard atmosphere (14.695949 psi), so the
                // value can be converted as PSI. This assumes the inHg reading is relative to
                // atmosphere, e.g. 0 inHg becomes 14.695949 psi and 1 inHg 15.187103 psi.
                value = value * 0.4911542f + 14.695949f;
            }
            else if (toUnit == ScalarUnits.InchOfMercury)
            {
                // The conversion runs into PSI, and the block after the conversion maps PSI back
                // to inHg.
                fixedTo = ScalarUnits.PoundForcePerSquareInch;
            }
            // Both units are looked up within the target unit's class, so a source unit from
            // another UnitsNet quantity fails to resolve.
            if (TryGetUnitsNetTargetEnums(fixedFrom, out var from, fixedTo, out var to, targetPritatiaType))
            {
                // If UnitsNet throws, DoUnitsNetConvert logs it and returns the input value, and
                // this path still counts as converted.
                convertedValue = (float)(double)DoUnitsNetConvert(value, from, to);
                conversionOccurred = true;
            }
            // Undo the atmosphere offset and the scale after converting to PSI, so the result
            // lands back on the inHg-relative scale. This runs even when the library conversion
            // failed, so a failed conversion still gets the offset subtracted.
            if (toUnit == ScalarUnits.InchOfMercury)
            {
                convertedValue = (convertedValue - 14.695949f) / 0.4911542f;
            }
            return conversionOccurred;
        }
        /// <summary>
        /// Perform scalar units conversion of value from one unit to another
        /// Can throw exception if no conversion function found
        /// </summary>
        /// <param name="value"></param>
        /// <param name="fromUnit"></param>
        /// <param name="toUnit"></param>
        /// <returns></returns>
        public virtual float Convert(float value, ScalarUnits fromUnit, ScalarUnits toUnit)
        {
            if (!TryConvert(value, fromUnit, toUnit, out var result, out var targetPritatiaType))
            {
                // The message shows Undefined as the class when toUnit has no product-db row.
                throw new Exception($"No conversion function found:{fromUnit} -> {toUnit}|{targetPritatiaType}");
            }
            return result;
        }

        public virtual uint Convert(uint value, ScalarUnits fromUnit, ScalarUnits toUnit)
        {
            if (fromUnit == toUnit)
            {
                return value;
            }

            var pritatiaTargetType = GetUnitType(toUnit);

            // The resolve result is ignored; if neither unit resolves, both enums are null and
            // DoUnitsNetConvert returns the value unchanged.
            TryGetUnitsNetTargetEnums(fromUnit, out var from, toUnit, out var to, pritatiaTargetType);
            // The decimal-to-uint cast drops the fraction, so 1.9 becomes 1, and it throws
            // OverflowException for results below 0 or above uint.MaxValue.
            return (uint)(decimal)DoUnitsNetConvert((decimal)value, from, to);
        }
        public virtual object? Convert(object? value, ScalarUnits fromUnit, ScalarUnits toUnit)
        {
            if (fromUnit == toUnit)
            {
                return value;
            }
            if (value == null)
            {
                return new ArgumentException($"Can't convert null from {fromUnit} to {toUnit}");
            }
            // A Number source has no known unit class, so the value is returned unchanged after a
            // warning.
            if (fromUnit == ScalarUnits.Number)
            {
                _logger.Warning($"Can't determine conversion of {value} from {fromUnit} to {toUnit}");
                return value;
            }
            if (value is float)
            {
                float number = (float)value;
                // These calls go to the virtual overloads, so a subclass override of
                // Convert(float) also applies when the call comes through Format.
                return Convert(number, fromUnit, toUnit);
            }
            else if (value is uint)
            {
                uint number = (uint)value;
                return Convert(number, fromUnit, toUnit);
            }
            throw new NotImplementedException("Only support floats and uints right now. Not " + value.GetType().Name);
        }

        private bool TryGetUnitsNetTargetEnums(ScalarUnits fromPritatiaUnit, out Enum? from, ScalarUnits toPritatiaUnit, out Enum? to, ScalarTypes targetPritatiaType)
        {
            to = from = null;
            // The && short-circuits, so if the source unit fails, to stays null and the target is
            // not looked up.
            return TryPritatiaUnitToThirdpartyUnit(fromPritatiaUnit, targetPritatiaType, out from) && TryPritatiaUnitToThirdpartyUnit(toPritatiaUnit, targetPritatiaType, out to);
        }
        private bool TryPritatiaScalarTypeToThirdpartyUnitType(ScalarTypes pritatiaUnitType, out QuantityInfo? thirdPartyInfo)
        {
            thirdPartyInfo = null;

            var pritatiaName = pritatiaUnitType.ToString();
            // ScalarTypes names must match UnitsNet quantity names exactly, case included, or
            // there is no mapping.
            var unitsNetTypeName = Quantity.Names.FirstOrDefault(unitsNetName => unitsNetName == pritatiaName);
            if (!string.IsNullOrEmpty(unitsNetTypeName))
            {
                thirdPartyInfo = Quantity.ByName[unitsNetTypeName];
                return true;
            }
            return false;
        }
        /// <summary>
        /// Matches by enum member name within the class's UnitsNet quantity, e.g. a ScalarUnits
        /// member named PoundForcePerSquareInch matches the UnitsNet unit of that name; when
        /// several names match, the first one is taken.
        /// </summary>
        private bool TryPritatiaUnitToThirdpartyUnit(ScalarUnits pritatiaUnit, ScalarTypes unitType, out Enum? thirdPartyEnum)
        {
            thirdPartyEnum = null;
            if (TryPritatiaScalarTypeToThirdpartyUnitType(unitType, out var unitTypeInfo) && unitTypeInfo != null)
            {
                var stringValue = pritatiaUnit.ToString();
                var parsed = unitTypeInfo.UnitInfos.FirstOrDefault(u => u.Value.ToString() == stringValue);
                if (parsed != null)
                {
                    thirdPartyEnum = parsed.Value;
                    return true;
                }
            }
            return false;
        }

        private ScalarTypes GetUnitType(ScalarUnits pritatiaUnit)
        {
            var item = GetUnitItem(pritatiaUnit);
            // Undefined means the product db has no row for the unit, and TryConvert then fails
            // early.
            return item == null ? ScalarTypes.Undefined : item.Type;
        }
        private QuantityValue DoUnitsNetConvert(QuantityValue value, Enum? fromUnit, Enum? toUnit)
        {
            // This compares the boxed Enum references, so it returns the value directly when both
            // units are null.
            if (fromUnit == toUnit)
            {
                return value;
            }
            try
            {
                // On an exception from UnitsNet, the error is logged and the input is returned
                // unconverted, so callers get a number instead of an exception.
                return UnitsNet.UnitConverter.Convert(value, fromUnit, toUnit);
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to convert to {toUnit} from {fromUnit}, defaulting to original {value}: {ex.Message}");
                return value;
            }
        }
        public UnitItem? GetUnitItem(Parameters paramId)
        {
            // The display prefix that GetScalarParameterFormats returns is discarded here.
            return _productDb.GetScalarParameterFormats((uint)paramId, out var _);
        }

        public UnitItem? GetUnitItem(ScalarUnits unit)
        {
            return _productDb.DeserializeFrom<UnitItem>(string.Format(LookupUnitInfoQueryFormat, (int)unit));
        }

        public IEnumerable<UnitItem> GetSupportedUnits(ScalarTypes scalarType)
        {
            UnitItem[]? units = null;
            try
            {
                // Undefined has no units; both this case and query errors end up as an empty
                // sequence.
                if (scalarType != ScalarTypes.Undefined)
                {
                    units = _productDb.DeserializeAll<UnitItem>(string.Format(UnitLookupFormat, (int)scalarType));
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Getting supported units for {scalarType}: {ex.Message}");
            }
            return TemporarilySupplementUnits(units ?? Enumerable.Empty<UnitItem>(), scalarType);
        }

        IEnumerable<UnitItem> TemporarilySupplementUnits(IEnumerable<UnitItem> units, ScalarTypes scalarType)
        {
            // Hands the queried units back unchanged.
            return units;
        }

        /// <summary>
        /// A UnitItem whose constructor sets Disabled to true.
        /// </summary>
        private class TempDisabledUnitItem : UnitItem
        {
            internal TempDisabledUnitItem(string name) : base(name)
            {
                Disabled = true;
            }
        }

        public IEnumerable<UnitClassItem> GetUnitTypes()
        {
            UnitClassItem[]? units = null;
            try
            {
                units = _productDb.DeserializeAll<UnitClassItem>(UnitClassLookup);
            }
            catch (Exception ex)
            {
                _logger.Error("Getting unit classes: " + ex.Message);
            }
            // Query errors are logged and an empty sequence is returned.
            return units ?? Enumerable.Empty<UnitClassItem>();
        }

        /// <summary>
        /// Starts from the defaults F1, no prefix, no units and Number for both units. For example,
        /// prefix empty, precision F2 and units " kPa" give "{0:F2} kPa". If an exception is thrown
        /// partway, the values set before it are used.
        /// </summary>
        public string GetScalarFormatString(Parameters paramId, out ScalarUnits fromUnit, out ScalarUnits targetUnit)
        {
            targetUnit = ScalarUnits.Number;
            fromUnit = ScalarUnits.Number;
            var format = "F1";
            var units = string.Empty;
            var prefix = string.Empty;
            try
            {
                var unitItem = _productDb.GetScalarParameterFormats((uint)paramId, out prefix);
                if (unitItem != null)
                {
                    fromUnit = unitItem.Unit;
                    targetUnit = unitItem.Unit;
                    format = unitItem.Precision;
                    units = unitItem.DisplayUnits;

                    // See if user scalar customization applies
                    var customizations = GetCustomizations(paramId);
                    if (customizations != null)
                    {
                        if (!string.IsNullOrEmpty(customizations.Format))
                        {
                            format = customizations.Format;
                        }
                        if (customizations.Units != null)
                        {
                            // An override equal to the base unit keeps targetUnit as the base
                            // unit, so Format does no conversion.
                            if (customizations.Units != unitItem.Unit)
                            {
                                targetUnit = customizations.Units.Value;
                                // Targeted conversion
                                var customItem = GetUnitItem(targetUnit);
                                // When the target unit has no row, the base unit's display text
                                // stays in place even though the value is converted.
                                if (customItem != null)
                                {
                                    units = customItem.DisplayUnits;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Building format string for {paramId}: {ex.Message}");
            }
            // The doubled braces produce literal braces, so the result is a composite format
            // string that has one placeholder.
            return $"{prefix}{{0:{format}}}{units}";
        }

        public string Format(Parameters paramId, object ecuValue, out object? convertedValue)
        {
            var formatString = GetScalarFormatString(paramId, out var from, out var to);
            // The units from the format lookup drive the conversion, so the displayed number and
            // unit text agree; Number to Number leaves the value untouched.
            convertedValue = Convert(ecuValue, from, to);
            return string.Format(formatString, convertedValue);
        }

        /// <summary>
        /// Reads the user-db setting on every access and rebuilds the map, so changes are seen at
        /// once; when there is no row, the map is empty.
        /// </summary>
        Dictionary<ScalarTypes, ScalarUnits> UserBuldUnitsDict
        {
            get
            {
                var setting = _userDb.Deserialize<ApplicationDbSetting>(UserScalarUnitCustomizationsKey);
                if (setting != null)
                {
                    _userSelectedUnitDict = ParseSetting(setting.Value);
                }
                else
                {
                    _userSelectedUnitDict = new Dictionary<ScalarTypes, ScalarUnits>();
                }
                return _userSelectedUnitDict;
            }
        }

        /// <summary>
        /// Parses text such as "T1,U1|T2,U2|". Settings written by SetUnitTypeDefaults end with
        /// '|', so the empty last segment fails the two-part check and logs a warning.
        /// </summary>
        private Dictionary<ScalarTypes, ScalarUnits> ParseSetting(string? userPairs)
        {
            var unitsDict = new Dictionary<ScalarTypes, ScalarUnits>();
            if (!string.IsNullOrEmpty(userPairs))
            {
                foreach (string keyValueString in userPairs.Split('|'))
                {
                    var pair = keyValueString.Split(',');
                    if (pair.Length == 2)
                    {
                        try
                        {
                            // Enum.Parse accepts member names or numeric strings; an unknown name
                            // throws, which is logged, and that pair is skipped.
                            var key = (ScalarTypes)Enum.Parse(typeof(ScalarTypes), pair[0]);
                            var value = (ScalarUnits)Enum.Parse(typeof(ScalarUnits), pair[1]);

                            if (value == ScalarUnits.Number)
                            {
                                _logger.Warning($"Invalid unit type for {key}");
                                continue;
                            }
                            // When a class appears twice, the first pair is kept.
                            if (unitsDict.ContainsKey(key))
                            {
                                _logger.Warning($"duplicate blkunit {key}: {value}?={unitsDict[key]}");
                                continue;
                            }
                            unitsDict.Add(key, value);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error($"Parsing usr blkunits ({pair[0]},{pair[1]}): {ex.Message}");
                        }
                    }
                    else
                    {
                        _logger.Warning($"blkunits:invalid serialized format {pair.Length} [{string.Join(',', pair)}]");
                    }
                }
            }
            return unitsDict;
        }
        public IEnumerable<KeyValuePair<ScalarTypes, ScalarUnits>> GetGlobalTypes()
        {
            // Returns a freshly parsed map from the user database and not the cached field.
            return UserBuldUnitsDict;
        }
        /// <summary>
        /// Will clear the device root scalar custom units then overload with the provided values
        /// </summary>
        /// <param name="pairs"></param>
        public void SetUnitTypeDefaults(IEnumerable<KeyValuePair<ScalarTypes, ScalarUnits>> pairs)
        {
            var updatedSetting = string.Empty;
            foreach (var pair in pairs)
            {
                // Pairs set to Number are left out of the stored string and their parameter
                // overrides are kept, e.g. {(A,U1),(B,Number)} is stored as "A,U1|".
                if (pair.Value != ScalarUnits.Number)
                {
                    updatedSetting += $"{pair.Key},{pair.Value}|";
                    // Overrides for each class are deleted before the new setting is written, so
                    // the class default becomes the value those parameters use.
                    ClearCustomizations(pair.Key);
                }
            }
            var setting = new ApplicationDbSetting(UserScalarUnitCustomizationsKey, updatedSetting);
            _userDb.Serialize(setting, true);

            // The cache copies every pair, including Number ones; a duplicate key makes this
            // constructor throw ArgumentException after the setting has already been saved.
            _userSelectedUnitDict = new Dictionary<ScalarTypes, ScalarUnits>(pairs);
        }
        public bool IsAnyParameterUnitCustomized(ScalarTypes scalarType)
        {
            // Parameter ids come from the product db and the count comes from the user db, so the
            // result is true when at least one of that class's parameters has a stored override.
            var paramIds = GetParameterIdsOf(scalarType);
            return _userDb.GetScalar($"select count(parameter_Id) from tblScalarProperties where parameter_Id in {paramIds};") > 0;
        }
    }
}
