using System.Windows;

namespace Pritatia.Efi.Controls
{
    /// <summary>
    /// Makes it easy to bind to a DataContext when one does not exist.
    /// </summary>
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// CreateInstanceCore.
        /// </summary>
        /// <returns></returns>
        protected override Freezable CreateInstanceCore()
        {
            // Freezable lets an instance declared in resources inherit the DataContext, which
            // elements outside the visual tree, such as DataGrid columns, cannot reach directly.
            return new BindingProxy();
        }



        #region Dependency properties

        /// <summary>
        /// The data to nding to.
        /// </summary>
        public object Data
        {
            get { return (object)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Data.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

        #endregion
    }
}
