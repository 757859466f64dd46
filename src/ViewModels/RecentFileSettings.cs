using System.Collections.Generic;
using IndoorPositioningSystem.Properties;

namespace IndoorPositioningSystem.ViewModels
{
    /// <summary>
    /// The recent files list of the user settings.
    /// </summary>
    public class RecentFileSettings : IRecentFiles
    {
        public List<RecentFile> RecentFiles
        {
            get => Settings.Default.RecentFiles ?? (Settings.Default.RecentFiles = new List<RecentFile>());
            set => Settings.Default.RecentFiles = value;
        }
    }
}
