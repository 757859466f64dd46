/*
 * Beacon kinds stored as a byte, numbered 0 to 5 in declaration order, so VIPS_Beacon is 0 and
 * NotChecked is 5. Each member's localized description key equals its own name.
 */
using IndoorPositioningSystem.Properties;
using Racelogic.Core;
 
namespace IndoorPositioningSystem.Views
{
    public enum BeaconType : byte
    {
        [LocalizableDescription("VIPS_Beacon", typeof(Resources))]
        VIPS_Beacon,
        [LocalizableDescription("VIPS_Rover", typeof(Resources))]
        VIPS_Rover,
        [LocalizableDescription("Unknown_Beacon", typeof(Resources))]
        Unknown_Beacon,
        [LocalizableDescription("Unknown_Rover", typeof(Resources))]
        Unknown_Rover,
        [LocalizableDescription("Unknown_Type", typeof(Resources))]
        Unknown_Type,
        [LocalizableDescription("NotChecked", typeof(Resources))]
        NotChecked
    }
}
