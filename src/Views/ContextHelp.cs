/*
 * Context help topics, one for each setting, such as mode, origin, rotation angle or Kalman
 * filter. Each topic except None links to a resource text through LocalizableDescription under a
 * key matching its name.
 */
using IndoorPositioningSystem.Properties;
using Racelogic.Core;
 
namespace IndoorPositioningSystem.Views
{
    public enum ContextHelp
    {
        /// <summary>
        /// Value 0, the default for an unset field; it is the only member without a description
        /// attribute.
        /// </summary>
        None,
        [LocalizableDescription("Mode", typeof(Resources))]
        Mode,
        [LocalizableDescription("PositionOutput", typeof(Resources))]
        PositionOutput,
        [LocalizableDescription("Origin", typeof(Resources))]
        Origin,
        [LocalizableDescription("RotationAngle", typeof(Resources))]
        RotationAngle,
        [LocalizableDescription("Environment", typeof(Resources))]
        Environment,
        [LocalizableDescription("AccuracyMode", typeof(Resources))]
        AccuracyMode,
        [LocalizableDescription("ElevationCorrection", typeof(Resources))]
        ElevationCorrection,
        [LocalizableDescription("KalmanFilter", typeof(Resources))]
        KalmanFilter,
        [LocalizableDescription("BlockBeaconDetection", typeof(Resources))]
        BlockBeaconDetection,
        [LocalizableDescription("StudioLedMode", typeof(Resources))]
        StudioLedMode,
    }
}
