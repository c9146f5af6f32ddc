using System.Globalization;
using System.Windows.Controls;
using System.Windows.Input;
using Pulse.Util;

namespace Pulse.User_Controls
{
    /// <summary>
    /// Shows the dome's sidereal rate; when the popup closes the rate is sent unless the dome
    /// already rotates at it.
    /// </summary>
    public partial class SiderealPopup : UserControl
    {
        public SiderealPopup()
        {
            InitializeComponent();
        }

        public Pulsar.IDome Dome { get; set; }

        public void Refresh()
        {
            txtSpeed.Text = Dome.Sidereal.ToString();
            txtSpeed.SelectAll();
            txtSpeed.Focus();
        }

        /// <summary>
        /// An unreadable rate, or the one the dome already rotates at, sends nothing.
        /// </summary>
        public void UpdateSpeed()
        {
            double speed;
            if (double.TryParse(txtSpeed.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out speed)
                && (speed != Dome.Sidereal || (Dome.Status != Pulsar.DomeState.Sidereal && Dome.Status != Pulsar.DomeState.SiderealFP)))
                Dome.RotateAtSpeed(speed);
        }

        private void txtSpeed_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ValidationFunctions.CheckIsNumeric(e);
        }
    }
}
