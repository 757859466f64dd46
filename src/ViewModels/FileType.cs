/*
 * Tells site files from beacon files.
 */
namespace IndoorPositioningSystem.ViewModels
{
    public enum FileType
    {
        Site,
        Beacon,
    }
}
