/*
 * A card with a title, arbitrary main content and an optional collapse toggle. Setting
 * Collapsible, in code or through a binding, updates CollapsibleVisibility and raises
 * PropertyChanged so the markup can show the toggle. Minimize_Click flips Collapsed, hides or
 * shows CollapseThis and swaps the arrow glyph. On load, UpdateCollapsed applies a Collapsed value
 * that was already true.
 */
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;


namespace Pritatia.Efi.Controls.Cards {
    /// <summary>
    /// Interaction logic for PESCard.xaml
    /// </summary>
    public partial class PESCard : UserControl, INotifyPropertyChanged {

        public PESCard() {
            // Set before InitializeComponent so the field matches Collapsible's default of false,
            // which keeps the toggle hidden until Collapsible becomes true.
            _collapsibleVisibility = Visibility.Collapsed;
            InitializeComponent();
        }

        private void OnLoad(object sender, RoutedEventArgs e) {
            UpdateCollapsed();
        }

        public static readonly DependencyProperty CollapsibleProperty = DependencyProperty.Register("Collapsible", typeof(bool), typeof(PESCard),
            new PropertyMetadata(false, OnCollapsibleChanged));

        public bool Collapsible {
            get {
                return (bool)GetValue(CollapsibleProperty);
            }
            set {
                SetValue(CollapsibleProperty, value);
                CollapsibleVisibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private Visibility _collapsibleVisibility;
        public Visibility CollapsibleVisibility {
            get {
                return _collapsibleVisibility;
            }
            set {
                if (_collapsibleVisibility != value) {
                    _collapsibleVisibility = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CollapsibleVisibility"));
                }
            }
        }

        /// <summary>
        /// Bindings and styles set the dependency property without calling the CLR setter, so this
        /// callback sends the new value back through Collapsible to keep CollapsibleVisibility in
        /// sync. The inner SetValue receives an unchanged value, so it does not trigger this
        /// callback again.
        /// </summary>
        private static void OnCollapsibleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            PESCard c = sender as PESCard;
            if (c != null) {
                c.Collapsible = (bool)e.NewValue;
            }
        }

        /// <summary>
        /// Plain auto-property rather than a dependency property, so it cannot be bound and its
        /// changes raise no notification.
        /// </summary>
        public bool Collapsed {
            get;
            set;
        }

        /// <summary>
        /// Registered under the name "Title", which is the name XAML bindings use, not the field's
        /// name.
        /// </summary>
        public static readonly DependencyProperty SetTitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(PESCard), new UIPropertyMetadata(null));

        public string Title {
            get {
                return (string)GetValue(SetTitleProperty);
            }
            set {
                SetValue(SetTitleProperty, value);
            }
        }

        public static readonly DependencyProperty MainContentProperty = DependencyProperty.Register("MainContent", typeof(object), typeof(PESCard), new UIPropertyMetadata(null));
        public object MainContent {
            get {
                return GetValue(MainContentProperty);
            }
            set {
                SetValue(MainContentProperty, value);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void Minimize_Click(object sender, RoutedEventArgs e) {
            if (!Collapsible) {
                return;
            }
            if (Collapsed) {
                CollapseThis.Visibility = Visibility.Visible;
                Minimize.Content = "▼";
                Collapsed = false;
            } else {
                CollapseThis.Visibility = Visibility.Collapsed;
                Minimize.Content = "▶";
                Collapsed = true;
            }
        }

        /// <summary>
        /// Only collapses: when Collapsed is false, the expanded state defined in the XAML is left
        /// as it is.
        /// </summary>
        private void UpdateCollapsed() {
            if (!Collapsible) {
                return;
            }
            if (Collapsed) {
                CollapseThis.Visibility = Visibility.Collapsed;
                Minimize.Content = "▶";
                Collapsed = true;
            }
        }
    }
}
