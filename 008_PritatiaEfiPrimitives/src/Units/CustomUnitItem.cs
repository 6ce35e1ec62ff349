/*
 * Wraps a unit enum value for display: it looks up the unit's default abbreviation in the UnitsNet
 * cache and builds a "name [abbreviation]" label with a fixed one-decimal format.
 */
using System;
using UnitsNet;
using UnitsNet.Units;

namespace Pritatia.Efi.Primitives.Units
{
    public class CustomUnitItem
    {
        public CustomUnitItem(System.Enum val)
        {
            UnitValue = val;
            // The lookup takes the enum's type and its value converted with Convert.ToInt32, which
            // overflows on values outside the int range.
            DisplayUnits = UnitAbbreviationsCache.Default.GetDefaultAbbreviation(val.GetType(), Convert.ToInt32(val));
            Name = $"{val.ToString()} [{DisplayUnits}]";
            Precision = "F1";
        }

        public string Name { get; }
        public string DisplayUnits { get; set; }
        public System.Enum UnitValue { get; set; }
        public string Precision { get; }
    }
}
