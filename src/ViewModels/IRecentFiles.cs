/*
 * Exposes a readable and replaceable list of RecentFile entries.
 */
using System.Collections.Generic;
 
namespace IndoorPositioningSystem.ViewModels
{
    public interface IRecentFiles
    {
        List<RecentFile> RecentFiles { get; set; }
    }
}
