/*
 * Carries a path for FilesViewModel.UpdateRecentFileList, which adds the path or moves it to the
 * top. The flag also refreshes an existing entry's last-access information.
 */
using IndoorPositioningSystem;
using Racelogic.Core;

namespace IndoorPositioningSystem.ViewModels
{
    public struct UpdateRecentFileListMessage
    {
        internal readonly string FileName;
        internal readonly bool UpdateLastAccessedInformation;

        public UpdateRecentFileListMessage(string filename, bool updateLastAccessedInformation)
        {
            FileName = filename;
            UpdateLastAccessedInformation = updateLastAccessedInformation;
        }
    }
}
