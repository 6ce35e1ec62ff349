/*
 * WPF user control that only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Pritatia.Efi.Controls.Tables
{
    /// <summary>
    /// Pritatia1DTableEditor.xaml 的交互逻辑
    /// </summary>
    public partial class Pritatia1DTableEditor : UserControl
    {
        public Pritatia1DTableEditor()
        {
            // Loads the XAML content; named child elements exist only after this call.
            InitializeComponent();
        }
    }
}
