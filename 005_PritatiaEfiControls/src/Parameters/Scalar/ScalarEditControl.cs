using System.Windows.Controls;

namespace Pritatia.Efi.Controls.Parameters.Scalar;

/// <summary>
/// Control editing one scalar parameter; its look comes from the application's template.
/// </summary>
public class ScalarEditControl : Control
{
}
