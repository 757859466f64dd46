/*
 * Copies the five live display settings from Settings.Default when made, holds edits to them, and
 * writes them back and persists them on Save. Edits that are never saved leave the stored settings
 * unchanged.
 */
using IndoorPositioningSystem.Properties;

namespace IndoorPositioningSystem.ViewModels
{
    /// <summary>
    /// The live display settings being edited; read from the user settings when made, written
    /// back by Save.
    /// </summary>
    public class LiveDataSettingViewModel
    {
        /// <summary>
        /// The initializers read the settings once at construction, so later changes to the
        /// settings are not seen by this instance.
        /// </summary>
        public FilterOrder SmoothingFilterOrder { get; set; } = Settings.Default.SmoothingFilterOrder;
        public float SmoothingFilterFrequency { get; set; } = Settings.Default.SmoothingFilterFrequency;
        public bool ShowHeading { get; set; } = Settings.Default.ShowHeading;
        public bool ShowPositionHistory { get; set; } = Settings.Default.ShowPositionHistory;
        public int DisplayHistoryLength { get; set; } = Settings.Default.DisplayHistoryLength;

        internal void Save()
        {
            Settings.Default.SmoothingFilterOrder = SmoothingFilterOrder;
            Settings.Default.SmoothingFilterFrequency = SmoothingFilterFrequency;
            Settings.Default.ShowHeading = ShowHeading;
            Settings.Default.ShowPositionHistory = ShowPositionHistory;
            Settings.Default.DisplayHistoryLength = DisplayHistoryLength;
            // Persists every user setting, not only these five.
            Settings.Default.Save();
        }
    }
}
