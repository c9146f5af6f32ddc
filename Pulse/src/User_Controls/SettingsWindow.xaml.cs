/*
 * Edits dome preferences. The constructor asks the dome to update its changeable values, then
 * Refresh copies each value into a text box or check box. Apply writes a box back only when it
 * parses and differs from the dome's current value, one setter per setting, and a final Refresh
 * shows what the dome holds afterward. Calibrate and restore to install call the dome directly,
 * and restore runs only after the user confirms. _Closed records the Closed event so the owner can
 * tell whether this instance can still be shown.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pulsar;
using Pulse.Util;

namespace Pulse.User_Controls
{
    /// <summary>
    /// The preferences that IDome lets a caller write, with calibration and restore to install.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        private IDome _Dome;
        /// <summary>
        /// Set only by the Closed handler. WPF throws if Show is called on a window that has
        /// closed, so the owner uses WindowClosed to decide whether to reuse this instance or make
        /// a new one.
        /// </summary>
        private bool _Closed;

        public SettingsWindow(IDome dome)
        {
            InitializeComponent();
            _Dome = dome;
            _Closed = false;
            Closed += (sender, e) => _Closed = true;

            // This runs ahead of Refresh so that the boxes are filled only after the dome has been
            // asked to update the values they show.
            _Dome.UpdateDisplayChangableValues();
            Refresh();
        }

        /// <summary>
        /// True once the window has closed; a closed window cannot be shown again.
        /// </summary>
        public bool WindowClosed()
        {
            return _Closed;
        }

        private void Refresh()
        {
            // The parameterless ToString uses the current culture, the same culture Apply parses
            // with. Under a German culture, 90.5 is shown as "90,5" and parses back with the same
            // comma.
            txtHomeAngle.Text = _Dome.HomeAngle.ToString();
            txtParkAngle.Text = _Dome.ParkAngle.ToString();
            txtLongitude.Text = _Dome.Longitude.ToString();
            txtLatitude.Text = _Dome.Latitude.ToString();
            txtTelescopeOffset.Text = _Dome.TelescopeOffset.ToString();
            txtMountOffsetX.Text = _Dome.MountOffset.X.ToString();
            txtMountOffsetY.Text = _Dome.MountOffset.Y.ToString();
            txtEncRev.Text = _Dome.EncRev.ToString();
            txtEncBlade.Text = _Dome.EncBlade.ToString();
            txtEncWheel.Text = _Dome.EncWheel.ToString();
            txtShutterTimeout.Text = _Dome.ShutterTimeout.ToString();
            txtRelayDelay.Text = _Dome.RelayDelay.ToString();
            chkBluetoothBond.IsChecked = _Dome.BluetoothBond;
            chkRelayAutoOpen.IsChecked = _Dome.RelayAutoOpen;
            chkRelayPolarity.IsChecked = _Dome.RelayPolarity;
            chkRelayWhenMoving.IsChecked = _Dome.RelayWhenMoving;
        }

        /// <summary>
        /// Writes each readable value that differs from the dome's, then shows what the dome
        /// holds, so a refused value goes back to the dome's.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            Apply(txtHomeAngle, _Dome.HomeAngle, v => _Dome.HomeAngle = v);
            Apply(txtParkAngle, _Dome.ParkAngle, v => _Dome.ParkAngle = v);
            Apply(txtLongitude, _Dome.Longitude, v => _Dome.Longitude = v);
            Apply(txtLatitude, _Dome.Latitude, v => _Dome.Latitude = v);
            Apply(txtTelescopeOffset, _Dome.TelescopeOffset, v => _Dome.TelescopeOffset = v);
            // MountOffset is replaced as a whole XY, so each line keeps the other half from the
            // dome. The Y line runs after the X line, so it reads the dome's X as it stands after
            // the X write.
            Apply(txtMountOffsetX, _Dome.MountOffset.X, v => _Dome.MountOffset = new XY { X = v, Y = _Dome.MountOffset.Y });
            Apply(txtMountOffsetY, _Dome.MountOffset.Y, v => _Dome.MountOffset = new XY { X = _Dome.MountOffset.X, Y = v });
            Apply(txtEncRev, _Dome.EncRev, v => _Dome.EncRev = v);
            Apply(txtEncBlade, _Dome.EncBlade, v => _Dome.EncBlade = v);
            Apply(txtEncWheel, _Dome.EncWheel, v => _Dome.EncWheel = v);
            Apply(txtShutterTimeout, _Dome.ShutterTimeout, v => _Dome.ShutterTimeout = v);
            Apply(txtRelayDelay, _Dome.RelayDelay, v => _Dome.RelayDelay = v);
            Apply(chkBluetoothBond, _Dome.BluetoothBond, v => _Dome.BluetoothBond = v);
            Apply(chkRelayAutoOpen, _Dome.RelayAutoOpen, v => _Dome.RelayAutoOpen = v);
            Apply(chkRelayPolarity, _Dome.RelayPolarity, v => _Dome.RelayPolarity = v);
            Apply(chkRelayWhenMoving, _Dome.RelayWhenMoving, v => _Dome.RelayWhenMoving = v);
            Refresh();
        }

        /// <summary>
        /// A double box that doesn't parse under the current culture is skipped, and the dome keeps
        /// its value. The Refresh at the end of btnApply_Click then puts the dome's value back in
        /// the box.
        /// </summary>
        private static void Apply(TextBox box, double current, Action<double> set)
        {
            double value;
            // Writing only on a change keeps untouched settings from being sent. A box showing 90
            // with the dome at 90 sends nothing, while 91 calls the setter once.
            if (double.TryParse(box.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value) && value != current)
                set(value);
        }

        private static void Apply(TextBox box, byte current, Action<byte> set)
        {
            byte value;
            // For byte settings, text outside 0 to 255, such as "300" or "-1", fails TryParse and
            // is skipped rather than wrapped.
            if (byte.TryParse(box.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value) && value != current)
                set(value);
        }

        private static void Apply(CheckBox box, bool current, Action<bool> set)
        {
            // IsChecked is a nullable bool, and its indeterminate null counts as unchecked. So a
            // null box with the dome at true writes false.
            if ((box.IsChecked == true) != current)
                set(box.IsChecked == true);
        }

        private void btnCalibrate_Click(object sender, RoutedEventArgs e)
        {
            _Dome.Calibrate();
        }

        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            // The dome is reset only on OK; Cancel leaves every setting as it was. Refresh then
            // reloads the boxes from the dome's restored values.
            if (MessageBox.Show(this, "Restore every setting to the values set at installation?", "Restore to install", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                _Dome.RestoreToInstall();
                Refresh();
            }
        }

        /// <summary>
        /// These keystroke filters check typed text only. Apply still parses every box and skips
        /// any it can't read.
        /// </summary>
        private void Signed_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ValidationFunctions.CheckIsNumeric(e);
        }

        private void Unsigned_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ValidationFunctions.CheckIsUNumeric(e);
        }

        private void Whole_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ValidationFunctions.CheckIsUInt(e);
        }
    }
}
