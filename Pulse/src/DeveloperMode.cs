using System;
using System.Windows;

namespace Pulse
{
    /// <summary>
    /// The unlocked developer items, kept as Dev_Menu flags in the user's settings.
    /// </summary>
    public static class DeveloperMode
    {
        public static event EventHandler<EventArgs> DeveloperModeChanged;

        /// <summary>
        /// False for a null value.
        /// </summary>
        public static bool GetBool(Enum value)
        {
            if (value == null)
                return false;
            return (Properties.Settings.Default.DevMenu & Convert.ToUInt32(value)) != 0;
        }

        /// <summary>
        /// Saves the change and raises DeveloperModeChanged; a null value sets nothing.
        /// </summary>
        public static void Set(Enum value, bool on)
        {
            if (value == null)
                return;
            uint flag = Convert.ToUInt32(value);
            uint flags = Properties.Settings.Default.DevMenu;
            Properties.Settings.Default.DevMenu = on ? flags | flag : flags & ~flag;
            Properties.Settings.Default.Save();
            DeveloperModeChanged?.Invoke(null, EventArgs.Empty);
        }

        public static Visibility GetDevMenuVis(Dev_Menu menu)
        {
            return GetBool(menu) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
