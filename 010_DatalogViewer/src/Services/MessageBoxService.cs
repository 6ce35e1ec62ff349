/*
 * Shows the WPF MessageBox behind IMessageBoxService, translating the program's button and result
 * enums to and from the WPF ones.
 */
using System.Windows;

namespace DatalogViewer.Services
{
    public enum MessageBoxResultCodes
    {
        /// <summary>
        /// Also what Show returns for any WPF result it does not map.
        /// </summary>
        None,
        Ok,
        Cancel,
        Yes,
        No
    }

    public enum MessageBoxButtonOptions
    {
        Ok,
        OkCancel,
        YesNo,
        YesNoCancel
    }

    public interface IMessageBoxService
    {
        MessageBoxResultCodes Show(string message, string caption, MessageBoxButtonOptions buttons);
    }

    /// <summary>
    /// Asks the user through the WPF message box.
    /// </summary>
    public class MessageBoxService : IMessageBoxService
    {
        public MessageBoxResultCodes Show(string message, string caption, MessageBoxButtonOptions buttons)
        {
            // Ok, and any value outside the enum, show a single OK button.
            var button = buttons switch
            {
                MessageBoxButtonOptions.OkCancel => MessageBoxButton.OKCancel,
                MessageBoxButtonOptions.YesNo => MessageBoxButton.YesNo,
                MessageBoxButtonOptions.YesNoCancel => MessageBoxButton.YesNoCancel,
                _ => MessageBoxButton.OK
            };
            // Any WPF result not listed here, such as None, maps to None.
            return MessageBox.Show(message, caption, button) switch
            {
                MessageBoxResult.OK => MessageBoxResultCodes.Ok,
                MessageBoxResult.Cancel => MessageBoxResultCodes.Cancel,
                MessageBoxResult.Yes => MessageBoxResultCodes.Yes,
                MessageBoxResult.No => MessageBoxResultCodes.No,
                _ => MessageBoxResultCodes.None
            };
        }
    }
}
