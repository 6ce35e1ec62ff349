using System.Windows.Controls;

namespace Pritatia.Efi.Controls.Dialogs;

/// <summary>
/// View of <see cref="Pritatia.Efi.Primitives.Dialogs.ScalarOffsetViewModel"/>.
/// </summary>
public partial class ScalarOffsetView : UserControl
{
    public ScalarOffsetView()
    {
        InitializeComponent();
    }
}
