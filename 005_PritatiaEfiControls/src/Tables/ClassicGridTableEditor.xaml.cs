using System.Windows;
using System.Windows.Controls;

namespace Pritatia.Efi.Controls.Tables
{
    /// <summary>
    /// Interaction logic for ClassicGridTableEditor.xaml
    /// </summary>
    public partial class ClassicGridTableEditor : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ClassicGridTableEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Style to use for axes headers.
        /// </summary>
        public Style AxisLabelStyle
        {
            get { return (Style)GetValue(AxisLabelStylePropProperty); }
            set { 
                // XAML attributes, styles and bindings set dependency properties through SetValue
                // and skip this setter. So _spot collapses only when code assigns AxisLabelStyle.
                SetValue(AxisLabelStylePropProperty, value);
                _spot.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// DependencyProperty for AxisLabelStyle.
        /// </summary>
        public static readonly DependencyProperty AxisLabelStylePropProperty =
            DependencyProperty.Register("AxisLabelStyle", typeof(Style), typeof(ClassicGridTableEditor), new PropertyMetadata(null));

        /// <summary>
        /// Style to use for the title headers.
        /// </summary>
        public Style TitleStyle
        {
            get { return (Style)GetValue(TitleStyleProperty); }
            set { SetValue(TitleStyleProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for TitleStyle.
        /// </summary>
        public static readonly DependencyProperty TitleStyleProperty =
            DependencyProperty.Register("TitleStyle", typeof(Style), typeof(ClassicGridTableEditor), new PropertyMetadata(null));
    }
}
