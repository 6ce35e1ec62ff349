/*
 * Enumerations for chart line roles, legend positions, point symbols and line patterns.
 */
namespace Pritatia.Efi.Controls.Chart.Model;

public enum LineType
{
	Primary,
	Secondary
}

public enum LegendPositionEnum
{
	North,
	NorthWest,
	West,
	SouthWest,
	South,
	SouthEast,
	East,
	NorthEast
}

public enum SymbolTypeEnum
{
	Circle,
	Dot,
	Square,
	Diamond,
	OpenDiamond,
	Triangle,
	InvertedTriangle,
	OpenTriangle,
	OpenInvertedTriangle,
	Star
}

public enum LinePatternEnum
{
	/// <summary>
	/// Numbering starts at 1, so the default value 0 is not a named pattern.
	/// </summary>
	Solid = 1,
	Dash,
	Dot,
	DashDot
}
