/*
 * Records the TreeView's most recently selected item in a private field. It subscribes to
 * SelectedItemChanged when attached and unsubscribes when detaching, so the handler does not keep
 * running after the behavior is removed.
 */
using System.Windows;
using Microsoft.Xaml.Behaviors;
using System.Windows.Controls;

namespace Pritatia.Efi.Controls.Behaviors
{
    public class TreeViewNextSelectedItemBehavior : Behavior<TreeView>
    {
        private object _selectedItem;

        protected override void OnAttached()
        {
            base.OnAttached();

            // Attach to the SelectedItemChanged event
            this.AssociatedObject.SelectedItemChanged += OnTreeViewSelectedItemChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // Detach the event handler
            if (this.AssociatedObject != null)
            {
                this.AssociatedObject.SelectedItemChanged -= OnTreeViewSelectedItemChanged;
            }
        }

        private void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The field is overwritten on every change, so it holds only the latest selection.
            _selectedItem = e.NewValue;
        }
    }
}
