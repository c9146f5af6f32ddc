using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pulse.Util;

namespace Pulse.User_Controls
{
    /// <summary>
    /// Sends the dome to the angle typed in the box.
    /// </summary>
    public partial class GotoPopup : UserControl
    {
        public GotoPopup()
        {
            InitializeComponent();
        }

        public Pulsar.IDome Dome { get; set; }

        /// <summary>
        /// Puts the dome's angle in the box.
        /// </summary>
        public void Refresh()
        {
            txtAngle.Text = Dome.Angle.ToString("0.0");
            txtAngle.SelectAll();
            txtAngle.Focus();
        }

        /// <summary>
        /// An empty or unreadable box sends nothing.
        /// </summary>
        private void Go()
        {
            double angle;
            if (double.TryParse(txtAngle.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out angle))
                Dome.GoToAngle(Pulsar.Util.Functions.ScaleAngle_0_360(angle));
        }

        private void btnGo_Click(object sender, RoutedEventArgs e)
        {
            Go();
        }

        private void txtAngle_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                Go();
        }

        private void txtAngle_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ValidationFunctions.CheckIsNumeric(e);
        }
    }
}
