/*
 * Asks for keyboard focus on the associated element when the element itself gets logical focus.
 * The handlers are added in OnAttached and removed in OnDetaching, before the base call.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;

namespace Pritatia.Efi.Controls.Behaviors
{
    public class Logical2KeyboardFocusBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.GotFocus += AssociatedObject_GotFocus;
            AssociatedObject.GotKeyboardFocus += AssociatedObject_GotKeyboardFocus;
        }

        private void AssociatedObject_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
        }

        private void AssociatedObject_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus bubbles up from descendants. Only focus aimed at this element is turned
            // into keyboard focus, so a child that gets focus keeps it.
            if (e.OriginalSource != AssociatedObject)
                return;
            AssociatedObject.Focus();
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                AssociatedObject.GotFocus -= AssociatedObject_GotFocus;
                AssociatedObject.GotKeyboardFocus -= AssociatedObject_GotKeyboardFocus;
            }

            base.OnDetaching();
        }
    }
}
