/*
 * Window code-behind that forwards two view events to MathChannelEditorViewModel commands, passing
 * the raw event args: a double-click on a channel label, and keyboard focus arriving at the math
 * text box. With any other DataContext both events do nothing.
 */
using DatalogViewer.Dialog.ViewModels;
using Pritatia.Efi.Shell.Dialogs;
using System.Windows;
using System.Windows.Input;

namespace DatalogViewer.Dialog.Views
{
    public partial class MathChannelEditor : Window, IDialogView
    {
        public MathChannelEditor()
        {
            InitializeComponent();
        }

        private void ChannelLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (DataContext as MathChannelEditorViewModel)?.SelectChannelCommand.Execute(e);
        }

        private void MathTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            (DataContext as MathChannelEditorViewModel)?.TextBoxFocusCommand.Execute(e);
        }
    }
}
