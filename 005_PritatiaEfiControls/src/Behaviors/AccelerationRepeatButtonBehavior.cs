/*
 * Speeds up a RepeatButton's auto-repeat the longer it is held. Each Click raised during a press
 * shortens the button's Interval by IntervalDecrementMs. Releasing the left mouse button, or any
 * key, puts back the Interval that was in effect when the press began. The Repeating property
 * stores that saved interval, so the press handler must set it to true before Click handlers
 * shorten anything.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Pritatia.Efi.Controls.Behaviors
{
    public class AccelerationRepeatButtonBehavior : Behavior<RepeatButton>
    {
        /// <summary>
        /// Registered under the name "IntervalDecrementMs" with a default of 1, so each repeated
        /// click shortens the interval by one millisecond unless set otherwise.
        /// </summary>
        public static readonly DependencyProperty OperationProperty =
           DependencyProperty.Register("IntervalDecrementMs", typeof(int), typeof(AccelerationRepeatButtonBehavior), new PropertyMetadata(1));

        public int IntervalDecrementMs
        {
            get { return (int)GetValue(OperationProperty); }
            set { SetValue(OperationProperty, value); } 
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Click += AssociatedObject_Click;
            AssociatedObject.PreviewMouseLeftButtonDown += AssociatedObject_PreviewMouseLeftButtonDown;
            AssociatedObject.PreviewMouseLeftButtonUp += AssociatedObject_PreviewMouseLeftButtonUp;
            AssociatedObject.KeyUp += AssociatedObject_KeyUp;

        }

        private bool _repeating;
        private int _currentInterval;

        /// <summary>
        /// Only a change of value acts. Going from false to true saves the button's current
        /// Interval, and going from true to false writes it back, so setting the same value again
        /// does nothing.
        /// </summary>
        protected bool Repeating
        {
            get { return _repeating; }
            set
            {
                if (_repeating != value)
                {
                    if (_repeating)
                    {
                        AssociatedObject.Interval = _currentInterval;
                    }
                    else
                    {
                        _currentInterval = AssociatedObject.Interval;
                    }
                    _repeating = value;
                }
            }
        }

        private void AssociatedObject_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Repeating = false;
        }

        private void AssociatedObject_KeyUp(object sender, KeyEventArgs e)
        {
            Repeating = false;
        }

        private void AssociatedObject_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Repeating = true;
        }

        private void AssociatedObject_Click(object sender, RoutedEventArgs e)
        {
            if (Repeating)
            {
                // Clamped at 1 so the interval never reaches zero or a negative value. With
                // Interval 100 and a decrement of 30, successive clicks give 70, 40, 10, then 1
                // and 1 again.
                var nextInterval = (AssociatedObject.Interval - IntervalDecrementMs);
                if (nextInterval < 1)
                {
                    nextInterval = 1;
                }
                AssociatedObject.Interval = nextInterval;
            }
        }

        private void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Repeating = AssociatedObject.IsPressed;
        }
    }
}
