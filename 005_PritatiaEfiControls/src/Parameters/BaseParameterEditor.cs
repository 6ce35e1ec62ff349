using System.Windows.Controls;

namespace Pritatia.Efi.Controls.Parameters;

/// <summary>
/// Base of the controls editing a bindable parameter, which is their DataContext.
/// </summary>
public class BaseParameterEditor : UserControl
{
}
