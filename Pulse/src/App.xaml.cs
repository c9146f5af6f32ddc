using System;
using System.Text;
using System.Timers;
using System.Windows;
using System.Xml.Serialization;
using PrivoNex.App;

namespace Pulse
{
    public partial class App : ESApplication
    {
        public App()
        {
            Product = "Pulse";
            SingleInstance = true;
        }

        public static App Instance
        {
            get { return (App)Current; }
        }

        /// <summary>
        /// Shows the disclaimer until it has been accepted, then the splash. The program is kept
        /// running while the disclaimer closes, and ends when it is closed without OK.
        /// </summary>
        protected override void main()
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            if (!Pulse.Properties.Settings.Default.Disclaimer)
                new Windows.Disclaimer().ShowDialog();
            if (!Pulse.Properties.Settings.Default.Disclaimer)
            {
                Shutdown();
                return;
            }
            ShutdownMode = ShutdownMode.OnLastWindowClose;
            new Windows.Splash().Show();
        }
    }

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
