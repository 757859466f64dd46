using System;

namespace IndoorPositioningSystem
{
    /// <summary>
    /// An entry of the recent files list; stored in the user settings.
    /// </summary>
    public class RecentFile
    {
        public string FileName { get; set; }
        public DateTime LastAccessed { get; set; }
        public bool IsPinned { get; set; }

        public RecentFile()
        {
        }

        public RecentFile(string fileName)
        {
            FileName = fileName;
            UpdateLastAccessedInformation();
        }

        public void UpdateLastAccessedInformation()
        {
            LastAccessed = DateTime.Now;
        }
    }
}
