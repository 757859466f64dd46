/*
 * Navigation views, each with a localized label. Browse takes its label from the "File" resource
 * key, while every other member uses a key matching its own name.
 */
using IndoorPositioningSystem.Properties;
using Racelogic.Core;
 
namespace IndoorPositioningSystem.ViewModels
{
    public enum NavigationViewType
    {
        [LocalizableDescription("File", typeof(Resources))]
        Browse,
        [LocalizableDescription("Site", typeof(Resources))]
        Site,
        [LocalizableDescription("Beacon", typeof(Resources))]
        Beacon,
        [LocalizableDescription("PingTable", typeof(Resources))]
        PingTable,
        [LocalizableDescription("Map", typeof(Resources))]
        Map,
        [LocalizableDescription("Upload", typeof(Resources))]
        Upload,
    }
}
