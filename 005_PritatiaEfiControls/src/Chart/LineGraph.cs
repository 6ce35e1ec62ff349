using System.Windows.Controls;

namespace Pritatia.Efi.Controls.Chart;

/// <summary>
/// Graph of a 1D table's line; its look comes from the application's template.
/// </summary>
public class LineGraph : Control
{
}
