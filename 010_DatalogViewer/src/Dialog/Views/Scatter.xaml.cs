using Pritatia.Efi.Shell.Dialogs;
using System.Windows;

namespace DatalogViewer.Dialog.Views
{
    public partial class Scatter : Window, IDialogView
    {
        public Scatter()
        {
            InitializeComponent();
        }
    }
}
