/*
 * Loads its XAML on construction; DialogService creates, binds and shows it as an IDialogView.
 */
using Pritatia.Efi.Shell.Dialogs;
using System.Windows;

namespace DatalogViewer.Dialog.Views
{
    public partial class ChannelConfigDialog : Window, IDialogView
    {
        public ChannelConfigDialog()
        {
            InitializeComponent();
        }
    }
}
