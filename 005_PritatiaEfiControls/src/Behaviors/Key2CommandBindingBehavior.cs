/*
 * Runs a bound ICommand when a chosen key is released inside the attached ItemsControl. The KeyUp
 * handler is added in OnAttached and removed in OnDetaching. Each release compares the key with
 * Key and, if they match and a command is set, passes CommandParameter to Execute.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pritatia.Efi.Controls.Behaviors
{
    /// <summary>
    /// Binds a comand (e.g. <seealso cref="IncreaseValueCommand"/>)
    /// to a key press.
    /// </summary>
    public class Key2CommandBindingBehavior : Behavior<ItemsControl>
    {
        /// <summary>
        /// The default of Key.None means nothing fires until a real key is set, because the handler
        /// returns early for events whose key is None.
        /// </summary>
        public static readonly DependencyProperty KeyProperty = DependencyProperty.Register(
            "Key", typeof(Key), typeof(Key2CommandBindingBehavior), new PropertyMetadata(Key.None));

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(Key2CommandBindingBehavior), new FrameworkPropertyMetadata());

        /// <summary>
        /// A null default parameter is passed to Execute unchanged.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter", typeof(object), typeof(Key2CommandBindingBehavior), new UIPropertyMetadata(null));

        public Key Key
        {
            get { return (Key)GetValue(KeyProperty); }
            set { SetValue(KeyProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // KeyUp bubbles, so a release inside any item container of the ItemsControl reaches
            // this handler.
            AssociatedObject.KeyUp += AssociatedObject_KeyUp;
        }

        private void AssociatedObject_KeyUp(object sender, KeyEventArgs e)
        {
            // With Key left at None, this early return means no event can ever match it.
            if (e.Key == Key.None)
                return;

            if (e.Key == (Key)GetValue(KeyProperty) && Command != null)
            {
                Command.Execute(GetValue(CommandParameterProperty));
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // The guard skips unsubscribing when there is no associated element.
            if (AssociatedObject != null)
                AssociatedObject.KeyUp -= AssociatedObject_KeyUp;
        }
    }
}
