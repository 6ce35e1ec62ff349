using System.Windows;
using System.Windows.Media;

namespace Pritatia.Efi.Controls;

/// <summary>
/// Dependency Properties for Pritatia.Efi.Controls
/// </summary>
public class DepProps
{
    /// <summary>
    /// A solid colored image to provide a swatch.
    /// </summary>
    public static DependencyProperty ImageSourceProperty =
        DependencyProperty.RegisterAttached(
            "ImageSource",
            typeof(ImageSource),
            typeof(DepProps),
            new PropertyMetadata(default(ImageSource))
            );

    /// <summary>
    /// The image that is the swatch.
    /// </summary>
    /// <param name="target"></param>
    /// <returns></returns>
    public static ImageSource GetImageSource(DependencyObject target)
    {
        // This is an attached property, so any element can carry it. The default null means no
        // swatch. The Get/Set pair lets XAML write DepProps.ImageSource.
        return (ImageSource)target.GetValue(ImageSourceProperty);
    }

    /// <summary>
    /// Set the swatch image.
    /// </summary>
    /// <param name="target"></param>
    /// <param name="value"></param>
    public static void SetImageSource(DependencyObject target, ImageSource value)
    {
        target.SetValue(ImageSourceProperty, value);
    }
}
