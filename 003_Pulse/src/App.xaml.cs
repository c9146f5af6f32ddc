using System;
using System.Text;
using System.Timers;
using System.Windows;
using System.Xml.Serialization;
using ConnectDevices;
using PrivoNex.App;
using PrivoNex.Profile;
using Pulsar_Observatories;
using static PrivoNex.Profile.ProfileAttributeTypes;

namespace Pulse
{
    /// <summary>
    /// Flags values are distinct bits so several menus can be unlocked together; the attribute
    /// holds the display name and unlock code.
    /// </summary>
    [Flags]
    public enum Dev_Menu : uint
    {
        [DevMode("Terminal", 2135)]
        Terminal = 0x01,
        [DevMode("Encoder Display", 7433)]
        Encoder_Display = 0x02,
        [DevMode("Test Window", 1427)]
        TestWindow = 0x04
    }

}
