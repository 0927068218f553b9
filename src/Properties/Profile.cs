/*
 * Stores one profile's settings through the ApplicationSettingsBase indexer, with each property
 * user-scoped under its own key. The colour is kept as the four-level string from
 * ColourAndLevel.ToString, and the adjustment as a separate int. This matches FromString, which
 * takes the two apart.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace Lightbox.Properties
{
    /// <summary>
    /// One profile's settings, kept apart from the other profiles by SettingsKey.
    /// </summary>
    internal sealed class Profile : ApplicationSettingsBase
    {
        /// <summary>
        /// The default parses through FromString to all four levels at 50.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("50,50,50,50")]
        public string ColourAndLevel
        {
            get => (string)this["ColourAndLevel"];
            set => this["ColourAndLevel"] = value;
        }

        /// <summary>
        /// The default of 100 makes AdjustedBrightnessLevel equal BrightnessLevel.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public int AdjustmentLevel
        {
            get => (int)this["AdjustmentLevel"];
            set => this["AdjustmentLevel"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string TargetDisplay
        {
            get => (string)this["TargetDisplay"];
            set => this["TargetDisplay"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("Presets")]
        public string Mode
        {
            get => (string)this["Mode"];
            set => this["Mode"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string FilterWheel
        {
            get => (string)this["FilterWheel"];
            set => this["FilterWheel"] = value;
        }

        /// <summary>
        /// Declares no default value, unlike the settings above.
        /// </summary>
        [UserScopedSetting]
        public string CurrentPreset
        {
            get => (string)this["CurrentPreset"];
            set => this["CurrentPreset"] = value;
        }

        [UserScopedSetting]
        public StringCollection Presets
        {
            get => (StringCollection)this["Presets"];
            set => this["Presets"] = value;
        }

        [UserScopedSetting]
        public StringCollection FilterSettings
        {
            get => (StringCollection)this["FilterSettings"];
            set => this["FilterSettings"] = value;
        }
    }
}
