/*
 * Switches the application's look by replacing every merged resource dictionary with one theme
 * XAML file from the named assembly.
 */
using System;
using System.Windows;

namespace DSP8_50_MVVM.Themes
{
    /// <summary>
    /// Loads a theme, Themes/&lt;name&gt;.xaml of the given assembly, into the application's
    /// resources.
    /// </summary>
    public class ThemeManager
    {
        private readonly string assemblyName;

        public ThemeManager(string _assemblyName)
        {
            assemblyName = _assemblyName;
        }

        public void SetTheme(string name)
        {
            // For name "Dark" the source is /<assembly>;component/Themes/Dark.xaml; a file that
            // cannot be found throws here, before anything is cleared.
            var theme = new ResourceDictionary
            {
                Source = new Uri($"/{assemblyName};component/Themes/{name}.xaml", UriKind.Relative)
            };
            Application.Current.Resources.MergedDictionaries.Clear();
            Application.Current.Resources.MergedDictionaries.Add(theme);
        }
    }
}
