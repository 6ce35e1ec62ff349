using System.Windows;
using System.Windows.Input;

namespace Pritatia.Efi.Controls.Behaviors
{
    /// <summary>
    /// Attached property. Setting On on an element gives the referenced element keyboard focus once
    /// the element carrying the property has loaded.
    /// </summary>
    public static class KeyboardFocusBehavior
    {
        public static readonly DependencyProperty OnProperty = DependencyProperty.RegisterAttached(
            "On", typeof(FrameworkElement), typeof(KeyboardFocusBehavior), new PropertyMetadata(OnSetCallback));

        static KeyboardFocusBehavior()
        {
        }

        public static void SetOn(UIElement element, FrameworkElement value)
        {
            element.SetValue(OnProperty, value);
        }

        public static FrameworkElement GetOn(UIElement element)
        {
            return (FrameworkElement)element.GetValue(OnProperty);
        }

        /// <summary>
        /// Runs on every change of On. A null value does nothing. Each non-null value adds another
        /// Loaded handler that is never removed, and Loaded can fire again when the element
        /// re-enters the tree.
        /// </summary>
        private static void OnSetCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var source = (FrameworkElement)dependencyObject;
            var target = GetOn(source);
            if (target == null)
                return;

            // HACK: When attaching to an event handler on the loaded
            // event of the target object BindingValidationError updates
            // were not being triggered on the target TextBox in the
            // grid cell, so focus is set once the source has loaded.
            source.Loaded += (s, e) => Keyboard.Focus(target);
        }
    }
}
