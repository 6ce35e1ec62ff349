/*
 * IDialogView window with no logic beyond loading XAML; DialogService creates and shows it.
 */
using Pritatia.Efi.Shell.Dialogs;
using System.Windows;

namespace DatalogViewer.Dialog.Views
{
    public partial class LoadProgress : Window, IDialogView
    {
        public LoadProgress()
        {
            InitializeComponent();
        }
    }
}
