/*
 * Beacon coverage display settings: off, or drawn at low or high resolution, each tied through
 * LocalizableDescription to a resource text.
 */
using IndoorPositioningSystem.Properties;
using Racelogic.Core;
 
namespace IndoorPositioningSystem.ViewModels
{
    public enum DisplayBeaconCoverage
    {
        [LocalizableDescription("DisplayBeaconCoverageOff", typeof(Resources))]
        Off,
        [LocalizableDescription("DisplayBeaconCoverageLowResolution", typeof(Resources))]
        LowResolution,
        [LocalizableDescription("DisplayBeaconCoverageHighResolution", typeof(Resources))]
        HighResolution,
    }
}
