/*
 * A parameter editor that adds nothing in code beyond loading its XAML to what BaseParameterEditor
 * provides.
 */
using System.Windows;
using System.Windows.Controls;
using Pritatia.Efi.Controls.Parameters;
using Arction.Wpf.Charting;
using System.ComponentModel.DataAnnotations;
using Pritatia.Efi.Controls.Numeric;

namespace Pritatia.Efi.Controls.Calculated {
    /// <summary>
    /// Interaction logic for CalculatedValueControl.xaml
    /// </summary>
    public partial class CalculatedValueControl : BaseParameterEditor {
        public CalculatedValueControl() {
            InitializeComponent();
        }
    }//class
}
