using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Pritatia.Efi.Controls.Util;

/// <summary>
/// Utility for manipulating ResourceDictionaries.
/// </summary>
public class ResourceDictionaryUtility
{
    /// <summary>
    /// Get the path for the executing assembly.
    /// </summary>
    /// <param name="theme">The Theme-specific resource dictionary to load.</param>
    /// <returns></returns>
    /// <example>
    /// ResourceDictionaryUtility.LocateAndMerge(
    /// App.Current.Resources,
    /// ResourceDictionaryUtility.GetPackedThemePath(Themes.Dark)
    /// );
    /// </example>
    public static string GetPackedThemePath(Themes theme)
    {
        // GetExecutingAssembly is the assembly holding this code, so themes come from this
        // library, not from the caller.
        return GetPackedThemePath(theme, Assembly.GetExecutingAssembly());
    }

    /// <summary>
    /// Get the path for a particular assembly.
    /// </summary>
    /// <param name="theme">The Theme-specific resource dictionary to load.</param>
    /// <param name="targetAssembly">The assembly from which to load the specified resource dictionary.</param>
    /// <returns></returns>
    /// <example>
    /// ResourceDictionaryUtility.LocateAndMerge(
    /// app.Current.Resources,
    /// ResourceDictionaryUtility.GetPackedThemePath(Themes.Dark)
    /// );
    /// </example>
    public static string GetPackedThemePath(Themes theme, Assembly targetAssembly)
    {
        return String.Format("pack://application:,,,/{0};component/Themes/{1}.xaml", targetAssembly.GetName().Name, theme.ToString());
    }

    /// <summary>
    /// Locate and merge resource dictionaries based on their path.
    /// </summary>
    /// <param name="resourceDict">The container for the dictionaries.</param>
    /// <param name="resources">The sources for the dictionaries.</param>
    /// <param name="append">Whether or not to append to the list of dictionaries or clear the list and start anew</param>
    /// <remarks>
    /// The container may be any type containing a resource dictionary,
    /// like the applicat)ion resoures, a control, or some other
    /// resource container.
    /// </remarks>
    public static void LocateAndMerge(
        ResourceDictionary resourceDict,
        IEnumerable<string> resources,
        bool append = false)
    {
        // With append false, every merged dictionary is removed, including ones this method did
        // not add.
        if (!append)
            resourceDict.MergedDictionaries.Clear();

        // *WARNING* Ensure there are no circular references between the dictionaries
        var mergedDictionary = new ResourceDictionary();
        // All paths go into one wrapper added as a single entry, so for duplicate keys the later
        // path wins. An empty list still adds an empty wrapper.
        foreach (string path in resources)
        {
            var resourceDictionary = new ResourceDictionary();
            // Setting Source loads at once. A bad path throws here, before the wrapper is added,
            // leaving an already cleared container empty.
            resourceDictionary.Source = new Uri(path, UriKind.RelativeOrAbsolute);
            mergedDictionary.MergedDictionaries.Add(resourceDictionary);
        }

        resourceDict.MergedDictionaries.Add(mergedDictionary);
    }
}

/// <summary>
/// Types of themes
/// </summary>
public enum Themes
{
    /// <summary>
    /// Suitable for colorful effects
    /// </summary>
    Colorful,

    /// <summary>
    /// Suitable for colorless items.
    /// </summary>
    Colorless,

    /// <summary>
    /// Suitable for high contrast black backgound situations.
    /// </summary>
    Dark
}
