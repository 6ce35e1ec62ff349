using System.Windows.Controls;

namespace Pritatia.Efi.Controls.Numeric;

/// <summary>
/// TextBox of the numeric cell editors; the grid commits or cancels through it.
/// </summary>
public class BaseNumericTextBox : TextBox
{
}
