/*
 * Window whose constructor only loads XAML; DialogService creates and binds it as an IDialogView.
 */
using Pritatia.Efi.Shell.Dialogs;
using System.Windows;

namespace DatalogViewer.Dialog.Views
{
    public partial class ChannelViewDialog : Window, IDialogView
    {
        public ChannelViewDialog()
        {
            InitializeComponent();
        }
    }
}
