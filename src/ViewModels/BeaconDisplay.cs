/*
 * Lists the three beacon visibility choices: hide all, hide unused or show all, each linked to a
 * localized resource text.
 */
using IndoorPositioningSystem.Properties;
using Racelogic.Core;
 
namespace IndoorPositioningSystem.ViewModels
{
    public enum BeaconDisplay
    {
        [LocalizableDescription("BeaconDisplay_HideAll", typeof(Resources))]
        HideAll,
        [LocalizableDescription("BeaconDisplay_HideUnused", typeof(Resources))]
        HideUnused,
        [LocalizableDescription("BeaconDisplay_ShowAll", typeof(Resources))]
        ShowAll
    }
}
