/*
 * Has a single value, Recent, described by the "Recent" resource text.
 */
using IndoorPositioningSystem.Properties;
using Racelogic.Core;
 
namespace IndoorPositioningSystem.ViewModels
{
    public enum FileOpenType
    {
        [LocalizableDescription("Recent", typeof(Resources))]
        Recent,
    }
}
