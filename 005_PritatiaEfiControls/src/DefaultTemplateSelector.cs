/*
 * Picks a DataTemplate for an item by naming convention: the last dot-separated part of the item's
 * full type name plus "Template" is looked up from the container's resources. If that key is not
 * found, or the item is null, the resource keyed "DefaultTemplate" is used instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Pritatia.Efi.Controls
{
    /// <summary>
    /// Used to lookup a DataTemplate.
    /// </summary>
    public class DefaultTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Called to get the Template.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            var element = container as FrameworkElement;

            if (item != null)
            {
                // A FullName of A.B.Point gives the key "PointTemplate". For a nested type,
                // A.Outer+Inner gives "Outer+InnerTemplate".
                var typeArray = item.GetType().FullName.Split('.');
                string plainType = "";

                if (typeArray.Length > 0)
                    plainType = typeArray[typeArray.Length - 1];

                plainType += "Template";

                var tmp = element.TryFindResource(plainType) as DataTemplate;

                if (tmp != null)
                    return tmp;
            }

            // Unlike TryFindResource, FindResource throws when the key cannot be found.
            return element.FindResource("DefaultTemplate") as DataTemplate;
        }
    }
}
