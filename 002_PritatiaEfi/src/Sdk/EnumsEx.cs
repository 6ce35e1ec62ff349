/*
 * Declares a sparse enum of quantity kinds and a units enum whose values mix implicit runs with
 * explicit restarts. The two enums share no numbering, so a kind cannot be turned into a unit by
 * casting. In both, Unknown aliases 0, so a zero value cannot tell Unknown from Undefined or
 * Number, and Enum.ToString may return either name.
 */
namespace Pritatia.Efi.Sdk
{
	public enum ScalarTypes
	{
		Undefined = 0,
		Unknown = Undefined,
		Acceleration,
		Angle = 4,
		Duration = 16,
		ElectricCurrent = 23,
		ElectricPotential = 28,
		Frequency = 41,
		Length = 52,
		Mass = 63,
		MassFlow = 65,
		Power = 76,
		Pressure = 79,
		Ratio = 81,
		RotationalSpeed = 89,
		Speed = 99,
		Temperature = 101,
		Volume = 111,
		AirFuelRatio = 255
	}

	public enum ScalarUnits
	{
		Number = 0,
		Percent,
		Second,
		Millisecond,
		Microsecond,
		MilesPerHour,
		Volt,
		Ratio,
		Currency,
		Hertz,
		PerSecond,
		KilometersPerHour,
		RevolutionPerMinute,
		PercentPerSecond,
		KPAPerSecond,
		PulsesPerMile,
		PulsesPerKilometer,
		PoundPerHour,
		AirToFuel,
		Inch,
		Millimeter,
		Centimeter,
		Meter,
		Feet,
		Mile,
		Kilometer,
		RotationPerSecond,
		/// <summary>
		/// The restart at 32 leaves 27 to 31 unnamed. Numbering then continues, so Kilopascal is
		/// 38.
		/// </summary>
		PoundForcePerSquareInch = 32,
		Acceleration,
		DPS,
		Fahrenheit,
		Celsius,
        Degree,
        Kilopascal,
		Bar = 40,
		Ampere = 43,
		Milliampere,
		Ounce = 46,
		Pound,
		Millivolt,
        Gram = 50,
        Kilogram,
		Tesla = 61,
		DegreesPerSecond,
		Latitude,
		Longitude,
		CubicInch = 66,
		Kilohertz,
        Megahertz = 72,
		Ohms = 75,
		PoundForcePerSquareInchGauge = 76,
		PoundPerMinute,
		GramPerSecond,
		DegreePerMinute,
		DegreePerSecond,
		RevolutionPerSecond,
		Watt,
		Kilowatt,
		MechanicalHorsepower,
		InchOfMercury,
		Liter,
		UsGallon,
		GramsPerCyl,
		LambdaAFR,
		GasAFR,
		E85AFR,
		MethanolAFR,
		CustomAFR,
		Unknown = Number
	}
}
