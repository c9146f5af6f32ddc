using System.Configuration;

namespace Pulse.Properties
{
    /// <summary>
    /// The user's settings, kept between runs.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// True once the disclaimer has been accepted
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Disclaimer
        {
            get { return (bool)this["Disclaimer"]; }
            set { this["Disclaimer"] = value; }
        }

        /// <summary>
        /// The unlocked Dev_Menu flags
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public uint DevMenu
        {
            get { return (uint)this["DevMenu"]; }
            set { this["DevMenu"] = value; }
        }
    }
}
