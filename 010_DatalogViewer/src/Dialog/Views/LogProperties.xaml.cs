/*
 * Window that loads its XAML; DialogService creates it, sets DataContext and owner, then shows it.
 */
using Pritatia.Efi.Shell.Dialogs;
using System.Windows;

namespace DatalogViewer.Dialog.Views
{
    public partial class LogProperties : Window, IDialogView
    {
        public LogProperties()
        {
            InitializeComponent();
        }
    }
}
