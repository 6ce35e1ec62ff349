/*
 * Abstract base for value converters that need a Prism container, exposed as the bindable
 * IOCContainer dependency property. Subclasses implement Convert, ConvertBack and the Freezable
 * factory CreateInstanceCore.
 */
using System;
using System.Globalization;
using System.Windows;

using System.Windows.Data;
using Prism.Ioc;

namespace Pritatia.Efi.Controls.Converters
{
    public abstract class BaseContainerConverter : Freezable, IValueConverter
    {
        public IContainerExtension IOCContainer
        {
            get => (IContainerExtension)GetValue(IOCContainerProperty);
            set => SetValue(IOCContainerProperty, value);
        }

        /// <summary>
        /// The default is null, so subclasses must check IOCContainer before resolving anything
        /// from it.
        /// </summary>
        public static readonly DependencyProperty IOCContainerProperty =
            DependencyProperty.Register("IOCContainer", typeof(IContainerExtension), typeof(BaseContainerConverter), new UIPropertyMetadata(null));

        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        public abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}
