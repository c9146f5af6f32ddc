/*
 * A WPF control that forwards button clicks and mouse holds to whatever IDome is set in its Dome
 * dependency property, and shows that dome's state in popups and labels. Setting Dome fires
 * OnDomePropertyChanged, which calls DomeRefresh to give the same dome to the goto and sidereal
 * popups and to set the demo label. The encoder label starts from the developer-mode setting and
 * follows its change event. Its context menu item can also toggle the label on its own.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Pulse.User_Controls {
    
    
    /// <summary>
    /// DomeUI
    /// </summary>
    public partial class DomeUI : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// The default is one Pulsar.Dome instance, created when the property is registered, so
        /// every DomeUI that never sets Dome shares it.
        /// </summary>
        public static readonly DependencyProperty DomeProperty = DependencyProperty.Register("Dome", typeof(Pulsar.IDome), typeof(DomeUI), new FrameworkPropertyMetadata(new Pulsar.Dome(), FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnDomePropertyChanged)));
        
        /// <summary>
        /// Kept so that repeated Settings clicks reuse one window instead of opening several.
        /// </summary>
        private SettingsWindow _SettingsWindow;
        
        public DomeUI() {
            InitializeComponent();
            DeveloperMode.DeveloperModeChanged += new EventHandler<EventArgs>(DeveloperModeChanged);
            // Called once directly so the encoder label matches the current developer mode before
            // any change event fires.
            DeveloperModeChanged(this, EventArgs.Empty);
        }
        
        private void DeveloperModeChanged(object sender, EventArgs e) {
            lblEncoder.Visibility = DeveloperMode.GetDevMenuVis(Dev_Menu.Encoder_Display);
        }
        
        public Pulsar.IDome Dome {
            get {
                return (Pulsar.IDome)GetValue(DomeProperty);
            }
            set {
                SetValue(DomeProperty, value);
            }
        }
        
        public void DomeRefresh() {
            gotoPopup.Dome = Dome;
            siderealPopup.Dome = Dome;
            // Only a DemoDome shows the demo label; any other dome type collapses it.
            if (Dome is Pulsar.DemoDome) {
                lblDemo.Visibility = Visibility.Visible;
                return;
            }
            lblDemo.Visibility = Visibility.Collapsed;
        }
        
        /// <summary>
        /// Static callback required by the registration; it casts sender back to the control and
        /// refreshes it.
        /// </summary>
        private static void OnDomePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            (sender as DomeUI).DomeRefresh();
        }
        
        public void KeyPressed(Key key) {
        }
        
        public void KeyReleased(Key key) {
        }
        
        /// <summary>
        /// Popups refresh when they open so they show the dome's state at that moment.
        /// </summary>
        private void PopUpGoto_Opened(object sender, EventArgs e) {
            gotoPopup.Refresh();
        }
        
        private void PopUpSidereal_Opened(object sender, EventArgs e) {
            siderealPopup.Refresh();
        }
        
        /// <summary>
        /// The sidereal popup applies its speed only when it closes.
        /// </summary>
        private void PopUpSidereal_Closed(object sender, EventArgs e) {
            siderealPopup.UpdateSpeed();
        }
        
        private void btnStop_Click(object sender, RoutedEventArgs e) {
            Dome.Stop();
        }
        
        private void btnHome_Click(object sender, RoutedEventArgs e) {
            Dome.FindHome();
        }
        
        private void btnPark_Click(object sender, RoutedEventArgs e) {
            Dome.Park();
        }
        
        /// <summary>
        /// Rotation lasts only while the button is held: the preview down event starts it and the
        /// matching up handler calls RotateStop.
        /// </summary>
        private void btnLeft_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            Dome.RotateLeft();
        }
        
        private void btnLeft_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            Dome.RotateStop();
        }
        
        private void btnRight_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            Dome.RotateRight();
        }
        
        private void btnRight_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            Dome.RotateStop();
        }
        
        private void btnOpen_Click(object sender, RoutedEventArgs e) {
            Dome.Open();
        }
        
        private void btnClose_Click(object sender, RoutedEventArgs e) {
            Dome.Close();
        }
        
        private void btnClearRelay_Click(object sender, RoutedEventArgs e) {
            Dome.ClearRelay();
        }
        
        private void btnSettings_Click(object sender, RoutedEventArgs e) {
            if (_SettingsWindow == null) {
                _SettingsWindow = new SettingsWindow(Dome);
            }
            // A closed WPF window cannot be shown again, so a new one replaces it.
            if (_SettingsWindow.WindowClosed()) {
                _SettingsWindow = new SettingsWindow(Dome);
            }
            // Runs on the window's dispatcher thread; Activate brings an already open window to
            // the front.
            _SettingsWindow.Dispatcher.Invoke(new Action(() => {
                _SettingsWindow.Show();
                _SettingsWindow.Activate();
            }));
        }
        
        private void Battery_MouseEnter(object sender, MouseEventArgs e) {
            PopUpBattery.IsOpen = true;
        }
        
        private void ucBattery_MouseLeave(object sender, MouseEventArgs e) {
            PopUpBattery.IsOpen = false;
        }
        
        private void mnuEncoderDisplay_Click(object sender, RoutedEventArgs e) {
            // Toggles visibility, whatever the developer-mode setting last chose.
            if (lblEncoder.Visibility == Visibility.Collapsed) {
                lblEncoder.Visibility = Visibility.Visible;
                return;
            }
            lblEncoder.Visibility = Visibility.Collapsed;
        }
        
        private void lblEncoder_ToolTipOpening(object sender, ToolTipEventArgs e) {
            // Encoder values are read each time the tooltip opens, so it shows values from the
            // moment of hovering.
            lblEncRev.Content = Dome.EncRev;
            lblEncBlade.Content = Dome.EncBlade;
            lblEncWheel.Content = Dome.EncWheel;
        }
    }
}
