/*
 * Window that only loads its XAML; DialogService creates, binds and opens it as an IDialogView.
 */
using Pritatia.Efi.Shell.Dialogs;
using System.Windows;

namespace DatalogViewer.Dialog.Views
{
    public partial class About : Window, IDialogView
    {
        public About()
        {
            InitializeComponent();
        }
    }
}
