/*
 * Holds the global settings in one shared Default instance, wrapped by Synchronized so that access
 * to it is serialized across threads.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace Lightbox.Properties
{
    /// <summary>
    /// The global settings: the profiles there are and the one in use.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The default names the single entry in the default Profiles collection, so a fresh
        /// install's current profile is in the list.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Default")]
        public string CurrentProfile
        {
            get => (string)this["CurrentProfile"];
            set => this["CurrentProfile"] = value;
        }

        /// <summary>
        /// The default is a serialized string collection holding the one entry, Default.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>" +
                             "<ArrayOfString xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                             "<string>Default</string></ArrayOfString>")]
        public StringCollection Profiles
        {
            get => (StringCollection)this["Profiles"];
            set => this["Profiles"] = value;
        }
    }
}
