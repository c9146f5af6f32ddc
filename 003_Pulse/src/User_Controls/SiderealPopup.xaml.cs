using System.Globalization;
using System.Windows.Controls;
using System.Windows.Input;
using Pulse.Util;

namespace Pulse.User_Controls
{
    /// <summary>
    /// Shows the dome's sidereal rate; a changed rate is sent when the popup closes.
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
        /// An unreadable or unchanged rate sends nothing.
        /// </summary>
        public void UpdateSpeed()
        {
            double speed;
            if (double.TryParse(txtSpeed.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out speed) && speed != Dome.Sidereal)
                Dome.RotateAtSpeed(speed);
        }

        private void txtSpeed_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ValidationFunctions.CheckIsNumeric(e);
        }
    }
}
