/*
 * Turns a RecentFile into one display string chosen by the converter parameter. "name" gives the
 * bare file name, "folder" gives its directory with the desktop and documents paths replaced by
 * localized names and backslashes shown as ">>", and "lastaccessed" gives the access date and
 * time. Any other parameter, or a value that is not a RecentFile, gives an empty string.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using IndoorPositioningSystem.Properties;
 
namespace IndoorPositioningSystem.Converters
{
    public class RecentFilesFileNameConverter : IValueConverter
    {
        #region Static fields
        /// <summary>
        /// Read once per process, when the class is first used; both are compared as path prefixes
        /// in Convert.
        /// </summary>
        private static string DesktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        private static string DocumentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        #endregion
 
        #region Methods     
        public object Convert(object value, Type targetType, Object parameter, CultureInfo culture)
        {
            string lastPartOfString = "";
            RecentFile recentFile = value as RecentFile;
            string desiredValue;
            // The parameter must be a string; null or another type leaves the result empty.
            if (recentFile != null && (desiredValue = parameter as string) != null)
            {
                switch (desiredValue)
                {
                    case "name":
                        lastPartOfString = Path.GetFileName(recentFile.FileName);
                        break;
                    case "folder":
                        lastPartOfString = Path.GetDirectoryName(recentFile.FileName);
                        // Replace swaps every occurrence, not only the prefix: with the desktop at
                        // C:\D, the folder C:\D\Site becomes the localized desktop name followed
                        // by \Site.
                        if (lastPartOfString.StartsWith(DesktopFolder)) lastPartOfString = lastPartOfString.Replace(DesktopFolder, Resources.Desktop);
                        if (lastPartOfString.StartsWith(DocumentsFolder)) lastPartOfString = lastPartOfString.Replace(DocumentsFolder, Resources.Documents);
                        // Runs after the folder substitutions because those match
                        // backslash-separated paths; the previous example ends as the desktop name
                        // followed by >>Site.
                        lastPartOfString = lastPartOfString.Replace("\\", ">>");
                        break;
                    case "lastaccessed":
                        // These formats follow the current thread culture, not the culture
                        // argument passed in.
                        lastPartOfString = recentFile.LastAccessed.ToShortDateString() + " " + recentFile.LastAccessed.ToShortTimeString();
                        break;
                }
            }
            return lastPartOfString;
        }
 
        public object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
