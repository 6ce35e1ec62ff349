namespace Pritatia.Efi.Controls.Chart.Model;

/// <summary>
/// A named line of the graph.
/// </summary>
public class LineSeries
{
    public string SeriesName { get; set; }

    public LineType TypeOfLine { get; set; }
}
