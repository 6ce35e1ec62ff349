/*
 * Loads its XAML only; DialogService instantiates it, binds its view model and shows it.
 */
using Pritatia.Efi.Shell.Dialogs;
using System.Windows;

namespace DatalogViewer.Dialog.Views
{
    public partial class Feedback : Window, IDialogView
    {
        public Feedback()
        {
            InitializeComponent();
        }
    }
}
