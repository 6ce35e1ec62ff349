using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pritatia.Efi.Controls.Behaviors
{
    /// <summary>
    /// Highlights the text of the associated <seealso cref="TextBox"/>
    /// when it receives focus.
    /// </summary>
    public class SelectAllOnFocusedBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            // Both focus events select all, so the text is selected whether focus arrives
            // logically or by keyboard, such as with Tab.
            AssociatedObject.GotFocus += AssociatedObject_GotFocus;
            AssociatedObject.GotKeyboardFocus += AssociatedObject_GotKeyboardFocus;
            AssociatedObject.PreviewMouseLeftButtonDown += AssociatedObject_PreviewMouseLeftButtonDown;
        }

        /// <summary>
        /// Takes focus on a click when the <see cref="TextBox"/> does not have it yet,
        /// so the click selects the text instead of placing the caret.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AssociatedObject_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the click handled stops the TextBox from placing the caret and dropping the
            // selection made on focus. This only happens while focus is outside, so later clicks
            // position the caret normally.
            if (!AssociatedObject.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                AssociatedObject.Focus();
            }
        }

        private void AssociatedObject_GotFocus(object sender, RoutedEventArgs e)
        {
            AssociatedObject.SelectAll();
        }

        private void AssociatedObject_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AssociatedObject.SelectAll();
        }
    }
}
