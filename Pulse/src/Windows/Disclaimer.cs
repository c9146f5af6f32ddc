using System.Windows;
using System.Windows.Controls;

namespace Pulse.Windows
{
    public partial class Disclaimer : Window
    {
        /// <summary>
        /// Shown until the user clicks OK.
        /// </summary>
        public Disclaimer()
        {
            InitializeComponent();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.Disclaimer = true; // Set disclaimer acceptance
            // Save persists the flag to the user settings file; without it acceptance lasts only
            // for this session and the notice reappears.
            Properties.Settings.Default.Save(); // Save the setting
            this.Close(); // Close the disclaimer window
        }
    }
}
