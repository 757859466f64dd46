using System;
using System.Linq;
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
            // An empty file name loads nothing, so this overload only makes sure an Application
            // exists.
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
            // Constructing an Application makes it Application.Current, so the Resources calls
            // below have a target. ResourceAssembly is set first so that relative resource URIs
            // resolve against the assembly holding MainWindow.
            if (Application.Current == null)
            {
                Application.ResourceAssembly = typeof(VIPS_Site_Setup.MainWindow).Assembly;
                var app = new Application();
            }

            if (!string.IsNullOrWhiteSpace(fileName))
            {
                var themeResourceUri = string.IsNullOrWhiteSpace(assemblyName) ? new Uri(fileName ?? "", UriKind.Relative) : new Uri(@"pack://application:,,,/" + assemblyName + ";component/" + fileName, UriKind.Absolute);

                // Matched by source, so the file is loaded and merged only once.
                if (!Application.Current.Resources.MergedDictionaries.Any(dictionary => dictionary.Source == themeResourceUri))
                {
                    Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = themeResourceUri });
                }
            }
        }
    }
}
