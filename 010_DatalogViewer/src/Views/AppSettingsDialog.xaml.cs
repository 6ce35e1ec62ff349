/*
 * User control whose constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace DatalogViewer.Views
{
    public partial class AppSettingsDialog : UserControl
    {
        public AppSettingsDialog()
        {
            InitializeComponent();
        }
    }
}
