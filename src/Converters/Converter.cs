using System;
using System.Windows;

namespace IndoorPositioningSystem.Converters
{
    /// <summary>
    /// Helper class to load the resource file
    /// </summary>
    internal class Converter
    {
        /// <summary>
        /// Loads the resource dictionary inside the given location.
        /// </summary>
        internal static void LoadResourceFileIfRequired()
        {
            LoadResourceFileIfRequired("", "");
        }

        /// <summary>
        /// Loads the resource dictionary inside the given location.
        /// </summary>
        /// <param name="fileName">The full name of the xaml file, including folder directories</param>
        /// <param name="assemblyName">The name of the assembly to search for the resource file within.
        /// If null or empty, it searches the DLL folder.</param>
        internal static void LoadResourceFileIfRequired(string fileName, string assemblyName = "")
        {
            if (Application.Current == null)
            {
                Application.ResourceAssembly = typeof(VIPS_Site_Setup.MainWindow).Assembly;
                var app = new Application();
            }

            if (!string.IsNullOrWhiteSpace(fileName))
            {
                var themeResourceUri = string.IsNullOrWhiteSpace(assemblyName) ? new Uri(fileName ?? "", UriKind.Relative) : new Uri(@"pack://application:,,,/" + assemblyName + ";component/" + fileName, UriKind.Absolute);

                var dictionary = new ResourceDictionary() { Source = themeResourceUri };
                if (!Application.Current.Resources.MergedDictionaries.Contains(dictionary))
                {
                    Application.Current.Resources.MergedDictionaries.Add(dictionary);
                }
            }
        }
    }
}
