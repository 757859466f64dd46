/*
 * Names the file commands: new, open, save, save as and close.
 */
namespace IndoorPositioningSystem.ViewModels
{
    public enum FileActionType
    {
        New,
        Open,
        Save,
        SaveAs,
        Close
    }
}
