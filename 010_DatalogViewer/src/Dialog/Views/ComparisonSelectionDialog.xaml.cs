/*
 * Plain IDialogView window: the constructor loads XAML, and DialogService sets its view model and
 * owner.
 */
using Pritatia.Efi.Shell.Dialogs;
using System.Windows;

namespace DatalogViewer.Dialog.Views
{
    public partial class ComparisonSelectionDialog : Window, IDialogView
    {
        public ComparisonSelectionDialog()
        {
            InitializeComponent();
        }
    }
}
