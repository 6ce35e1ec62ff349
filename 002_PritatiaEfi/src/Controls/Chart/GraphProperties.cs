namespace Pritatia.Efi.Controls.Chart;

/// <summary>
/// Per-parameter graph customizations handed out by IGraphService.
/// </summary>
public class GraphProperties
{
}
