/*
 * Scrolls the associated element into view each time ScrollIntoView changes to true.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;

namespace Pritatia.Efi.Controls.Behaviors
{
    public class ScrollIntoViewBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty ScrollIntoViewProperty = DependencyProperty.Register(
            "ScrollIntoView", typeof(bool), typeof(ScrollIntoViewBehavior), new PropertyMetadata(false, OnScrollIntoView));

        public bool ScrollIntoView
        {
            get { return (bool)GetValue(ScrollIntoViewProperty); }
            set { SetValue(ScrollIntoViewProperty, value); }
        }

        private static void OnScrollIntoView(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var b = d as ScrollIntoViewBehavior;
            // Only a change to true acts. To scroll again, the flag must go back to false first. A
            // true value set before attachment does nothing here.
            if (b != null && b.AssociatedObject != null && (bool)e.NewValue)
                b.AssociatedObject.BringIntoView();
        }
    }
}
