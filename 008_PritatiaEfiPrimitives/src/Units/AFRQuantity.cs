using System;
using System.Linq;
using UnitsNet;
using UnitsNet.Units;

namespace Pritatia.Efi.Primitives.Units
{
    /// <summary>
    ///     Quantity for AFR (Air/Fuel Ratio)
    /// </summary>
    public readonly struct AFRQuantity : IQuantity, IFormattable
    {
        /// <summary>
        /// Built once per type, so every instance shares one Info object. Lambda is the base unit
        /// and a value of 1 Lambda is the zero/default quantity. All units register an empty
        /// abbreviation and undefined base units.
        /// </summary>
        static AFRQuantity()
        {
            Info = new QuantityInfo("AFRQuantity", typeof(AFRQuantity),
                new UnitInfo[]
                {
                    new UnitInfo<AFRUnits>(AFRUnits.Lambda, "", BaseUnits.Undefined),
                    new UnitInfo<AFRUnits>(AFRUnits.Gas, "", BaseUnits.Undefined),
                    new UnitInfo<AFRUnits>(AFRUnits.E85, "", BaseUnits.Undefined),
                    new UnitInfo<AFRUnits>(AFRUnits.Methanol, "", BaseUnits.Undefined),
                    new UnitInfo<AFRUnits>(AFRUnits.Custom, "", BaseUnits.Undefined)
                },
                AFRUnits.Lambda, new AFRQuantity(1d, AFRUnits.Lambda), BaseDimensions.Dimensionless);
        }

        /// <summary>Initialize a new instance.</summary>
        /// <param name="value">The value</param>
        public AFRQuantity(double value)
            : this(value, AFRUnits.Lambda)
        {
        }

        /// <summary>Initialize a new instance.</summary>
        /// <param name="value">The value.</param>
        /// <param name="unit">The unit representation.</param>
        public AFRQuantity(double value, AFRUnits unit)
        {
            // Value converts implicitly from double to QuantityValue. Unit is stored as given,
            // with no check that it is a defined AFRUnits member.
            Unit = unit;
            Value = value;
            // Copies the shared static Info into the instance so IQuantity.QuantityInfo needs no
            // static lookup.
            QuantityInfo = Info;
        }

        /// <summary>
        ///     Unit information for AFR (Air/Fuel Ratio)
        /// </summary>
        public static QuantityInfo Info { get; }

        /// <inheritdoc />
        public QuantityValue Value { get; }

        /// <inheritdoc />
        public BaseDimensions Dimensions => BaseDimensions.Dimensionless;

        /// <inheritdoc />
        public QuantityInfo QuantityInfo { get; }

        /// <summary>
        ///     The unit the value is currently in.
        /// </summary>
        public AFRUnits Unit { get; }

        /// <summary>
        ///     The unit that the value is representing.
        /// </summary>
        System.Enum IQuantity.Unit => Unit;

        /// <inheritdoc />
        public bool Equals(IQuantity other, IQuantity tolerance)
            => other is AFRQuantity o && tolerance is AFRQuantity t && Math.Abs((double)Value - o.As(Unit)) <= t.As(Unit);

        /// <inheritdoc />
        public double As(System.Enum unit)
        {
            // Only AFRUnits is accepted. Any other enum type, or null, throws ArgumentException.
            if (unit is not AFRUnits unitAsAFRUnits)
                throw new ArgumentException();

            // A value can only be read back in the unit it already has; no conversion factors
            // exist between the fuel units. For example, 14.7 Gas read as Gas returns 14.7.
            if (unitAsAFRUnits == Unit)
                return (double)Value;

            // Asking for any other AFRUnits member throws, even Lambda from Gas.
            throw new ArgumentException();
        }

        /// <inheritdoc />
        public double As(UnitSystem unitSystem) => throw new System.NotImplementedException();

        #region ToString Methods

        /// <inheritdoc />
        public string ToString(IFormatProvider provider) => throw new System.NotImplementedException();

        /// <inheritdoc />
        public string ToString(IFormatProvider provider, int significantDigitsAfterRadix) => throw new System.NotImplementedException();

        /// <inheritdoc />
        public string ToString(IFormatProvider provider, string format, params object[] args) => throw new System.NotImplementedException();

        /// <inheritdoc />
        public override string ToString()
            => $"{Value} {Unit}";

        /// <inheritdoc />
        public string ToString(string format, IFormatProvider formatProvider)
            => throw new System.NotImplementedException();

        #endregion

        /// <summary>
        ///     Converts this AFRQuantity to another AFRQuantity with the unit representation <paramref name="unit" />.
        /// </summary>
        /// <returns>A AFRQuantity with the specified unit.</returns>
        public IQuantity ToUnit(System.Enum unit)
        {
            // This type check runs before As so that a wrong enum type gets a message naming the
            // parameter. The same-unit rule still applies inside As.
            if (unit is not AFRUnits AFRUnit)
                throw new ArgumentException($"Must be of type {nameof(AFRUnits)}.",
                nameof(unit));

            // This succeeds only when AFRUnit equals Unit, so the result is a copy with the same
            // value and unit.
            var converted = As(unit);
            return new AFRQuantity(converted, AFRUnit);
        }

        /// <summary>
        ///     Converts this AFRQuantity to another AFRQuantity with a unit representation from the specified unit system.
        /// </summary>
        /// <param name="unitSystem">The unit system to convert to.</param>
        /// <returns>A AFRQuantity with the specified unit system.</returns>
        public IQuantity ToUnit(UnitSystem unitSystem) => throw new NotImplementedException();
    }
}
