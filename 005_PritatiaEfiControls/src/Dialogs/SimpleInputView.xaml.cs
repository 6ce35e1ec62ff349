using System.Windows.Controls;

namespace Pritatia.Efi.Controls.Dialogs;

/// <summary>
/// View of <see cref="SimpleInputViewModel"/>.
/// </summary>
public partial class SimpleInputView : UserControl
{
    public SimpleInputView()
    {
        InitializeComponent();
    }
}
