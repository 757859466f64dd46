/*
 * Keeps user-scoped settings between runs: heading and position history display, history length,
 * smoothing filter order and cut-off, and the recent files list. Each property reads and writes
 * the base class indexer under its own name, so that name is the setting key. Defaults come from
 * the attributes, and a change is stored only once Save is called on the instance.
 */
using System.Collections.Generic;
using System.Configuration;
using IndoorPositioningSystem.ViewModels;

namespace IndoorPositioningSystem.Properties
{
    /// <summary>
    /// The user's settings, kept between runs: the live display options, the smoothing filter and
    /// the recent files list.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// A single shared instance, wrapped by Synchronized so that access from several threads is
        /// serialized.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowHeading
        {
            get => (bool)this[nameof(ShowHeading)];
            set => this[nameof(ShowHeading)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowPositionHistory
        {
            get => (bool)this[nameof(ShowPositionHistory)];
            set => this[nameof(ShowPositionHistory)] = value;
        }

        /// <summary>
        /// In seconds.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public int DisplayHistoryLength
        {
            get => (int)this[nameof(DisplayHistoryLength)];
            set => this[nameof(DisplayHistoryLength)] = value;
        }

        /// <summary>
        /// Stored by enum member name; the default is the Second member of FilterOrder.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Second")]
        public FilterOrder SmoothingFilterOrder
        {
            get => (FilterOrder)this[nameof(SmoothingFilterOrder)];
            set => this[nameof(SmoothingFilterOrder)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("3.5")]
        public float SmoothingFilterFrequency
        {
            get => (float)this[nameof(SmoothingFilterFrequency)];
            set => this[nameof(SmoothingFilterFrequency)] = value;
        }

        /// <summary>
        /// Has no default value attribute, so the getter can return null; RecentFileSettings
        /// replaces null with a new empty list.
        /// </summary>
        [UserScopedSetting]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public List<RecentFile> RecentFiles
        {
            get => (List<RecentFile>)this[nameof(RecentFiles)];
            set => this[nameof(RecentFiles)] = value;
        }
    }
}
