/*
 * Hosts a navigation button whose markup can bind to two string dependency properties, ViewKey and
 * ButtonText; the constructor only loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Pritatia.Efi.Controls.Buttons {
    /// <summary>
    /// Interaction logic for NavButtonControl.xaml
    /// </summary>
    [System.Windows.Markup.ContentProperty("ButtonText")]
    public partial class NavButtonControl : UserControl {
        /// <summary>
        /// Registered without metadata, so the default is null and no change callback runs; nothing
        /// in this class reads the value.
        /// </summary>
        public static readonly DependencyProperty ViewKeyProperty = DependencyProperty.Register(
          "ViewKey",typeof(string),typeof(NavButtonControl)
        );
        public string ViewKey {
            get {
                return(string)GetValue(ViewKeyProperty);
            }
            set {
                SetValue(ViewKeyProperty, value);
            }
        }
        /// <summary>
        /// ButtonText is the control's content property, so text written between the control's tags
        /// in XAML is stored here.
        /// </summary>
        public static readonly DependencyProperty ButtonTextProperty = DependencyProperty.Register(
          "ButtonText", typeof(string), typeof(NavButtonControl)
        );
        public string ButtonText {
            get {
                return (string)GetValue(ButtonTextProperty);
            }
            set {
                SetValue(ButtonTextProperty, value);
            }
        }

        public NavButtonControl() {
            InitializeComponent();
        }
    }
}
