/*
 * Draws a dome's current azimuth, its home and park positions and its rotation direction. Each
 * value is a dependency property whose change callback pushes it into rotation transforms and
 * visibility settings on elements named in the XAML. Home and park angles both feed CheckParkType,
 * which compares the two and shows one of several park markers, or the home icon. Direction
 * changes queue arrow visibility updates through the dispatcher rather than applying them at once.
 */
using System;
using System.Windows;

namespace Pulse.User_Controls {
    /// <summary>
    /// A user control that can be used to show the angle of the dome.
    /// </summary>
    public partial class DomeDisplay {
        /// <summary>
        /// Default 0.0; the callback rotates the home line and re-runs the park classification,
        /// because whether park counts as at, left of or right of home depends on both angles.
        /// </summary>
        public static readonly DependencyProperty HomeAngleProperty =
            DependencyProperty.Register(nameof(HomeAngle), typeof (double), typeof (DomeDisplay),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None,
                    OnHomeAnglePropertyChanged));

        public static readonly DependencyProperty ParkAngleProperty =
            DependencyProperty.Register(nameof(ParkAngle), typeof (double), typeof (DomeDisplay),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None,
                    OnParkAnglePropertyChanged));

        /// <summary>
        /// The direction of travel of the dome.
        /// </summary>
        public static readonly DependencyProperty DirectionProperty =
            DependencyProperty.Register(nameof(Direction), typeof (Pulsar.Direction), typeof (DomeDisplay),
                new FrameworkPropertyMetadata(Pulsar.Direction.Idle, FrameworkPropertyMetadataOptions.None,
                    OnDirectionPropertyChanged));

        /// <summary>
        /// Current dome azimuth; any change goes through SetAngle, which normalises it before
        /// display.
        /// </summary>
        public static readonly DependencyProperty DisplayAngleProperty =
            DependencyProperty.Register(nameof(DisplayAngle), typeof (double), typeof (DomeDisplay),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None,
                    OnDisplayAnglePropertyChanged));


        /// <summary>
        /// TargetVisible, TargetAngle, ExtraVisible, Extra and Calibrating are registered without a
        /// change callback, so setting them runs none of this class's code.
        /// </summary>
        public static readonly DependencyProperty TargetVisibleProperty =
            DependencyProperty.Register(nameof(TargetVisible), typeof (bool), typeof (DomeDisplay),
                new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty TargetAngleProperty =
            DependencyProperty.Register(nameof(TargetAngle), typeof (double), typeof (DomeDisplay),
                new FrameworkPropertyMetadata(0.0));

        public static readonly DependencyProperty ExtraVisibleProperty =
            DependencyProperty.Register(nameof(ExtraVisible), typeof (bool), typeof (DomeDisplay),
                new FrameworkPropertyMetadata(false));


        public static readonly DependencyProperty ExtraProperty =
            DependencyProperty.Register(nameof(Extra), typeof (string), typeof (DomeDisplay),
                new FrameworkPropertyMetadata(""));

        public static readonly DependencyProperty HomeTargetVisibleProperty =
            DependencyProperty.Register(nameof(HomeTargetVisible), typeof (bool), typeof (DomeDisplay),
                new FrameworkPropertyMetadata(false, OnHomeTargetVisiblePropertyChanged));

        public static readonly DependencyProperty CalibratingProperty =
            DependencyProperty.Register(nameof(Calibrating), typeof (bool), typeof (DomeDisplay),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// WPF does not raise change callbacks for default values, or when a property is set to its
        /// current value, so named elements keep their XAML state until a property first changes.
        /// </summary>
        public DomeDisplay() { InitializeComponent(); }

        /// <summary>
        /// ScaleAngle maps the angle into 0 to 360, so -30 becomes 330 and 725 becomes 5, and the
        /// same value drives both the needle and the label.
        /// </summary>
        public void SetAngle(double angle) {
            angle = ScaleAngle(angle);
            lineAngle.Angle = angle;
            triAngle.Angle = angle;
            // Formats with one decimal, a leading space and a degree sign, for example " 330.0°";
            // the decimal separator follows the current culture.
            lblAngle.Content = string.Format(" {0:0.0}°", angle);
        }

        public double DisplayAngle {
            get => (double) GetValue(DisplayAngleProperty);
            set => SetValue(DisplayAngleProperty, value);
        }

        private static void OnDisplayAnglePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            (sender as DomeDisplay).SetAngle((sender as DomeDisplay).DisplayAngle);
        }

        /// <summary>
        /// Unlike SetAngle this uses the raw angle. The icon gets the negated angle, the inverse of
        /// the line's rotation.
        /// </summary>
        public void SetHomeAngle(double angle) {
            lineHomeAngle.Angle = angle;
            iconHomeAngle.Angle = -angle;
            CheckParkType();
        }

        public double HomeAngle {
            get => (double) GetValue(HomeAngleProperty);
            set => SetValue(HomeAngleProperty, value);
        }

        private static void OnHomeAnglePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            (sender as DomeDisplay).SetHomeAngle((sender as DomeDisplay).HomeAngle);
        }

        /// <summary>
        /// All three park variants rotate together, so whichever one SetParkType makes visible is
        /// already at the right angle.
        /// </summary>
        public void SetParkAngle(double angle) {
            lineParkCentreAngle.Angle = angle;
            lineParkOLAngle.Angle = angle;
            lineParkORAngle.Angle = angle;
            iconParkCentreAngle.Angle = -angle;
            iconParkOLAngle.Angle = -angle;
            iconParkORAngle.Angle = -angle;
            CheckParkType();
        }

        /// <summary>
        /// Reads the HomeAngle and ParkAngle properties rather than arguments, so it gives the same
        /// result whichever setter called it. Both are scaled into 0 to 360 first.
        /// </summary>
        void CheckParkType() {
            double home = ScaleAngle(HomeAngle);
            double park = ScaleAngle(ParkAngle);
            // Degrees within which park counts as beside home; both ends of the range are
            // inclusive.
            double tolerance = 12;

            // Exact double equality: park 10.0 and home 10.0001 do not match, and fall through to
            // the Right test.
            if (park == home) {
                SetParkType(ParkType.Home);
            } else if (park < home && park >= home - tolerance) {
                SetParkType(ParkType.Left);
            } else if (park > home && park <= home + tolerance) {
                SetParkType(ParkType.Right);
            } else if (park - 360 < home && park - 360 >= home - tolerance) {
                SetParkType(ParkType.Left);
            } else if (park > home - 360 && park <= home - 360 + tolerance) {
                SetParkType(ParkType.Right);
            } else {
                // Anything more than 12 degrees from home either way shows the centred park
                // marker.
                SetParkType(ParkType.Centre);
            }
        }

        public double ParkAngle {
            get => (double) GetValue(ParkAngleProperty);
            set => SetValue(ParkAngleProperty, value);
        }

        private static void OnParkAnglePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            (sender as DomeDisplay).SetParkAngle((sender as DomeDisplay).ParkAngle);
        }

        public Pulsar.Direction Direction {
            get => (Pulsar.Direction) GetValue(DirectionProperty);
            set => SetValue(DirectionProperty, value);
        }

        /// <summary>
        /// Uses e.NewValue; any value other than Clockwise or Anticlockwise falls through to Idle.
        /// </summary>
        private static void OnDirectionPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            var dome = sender as DomeDisplay;
            switch ((Pulsar.Direction) e.NewValue) {
            case Pulsar.Direction.Clockwise:
                dome.Clockwise();
                break;
            case Pulsar.Direction.Anticlockwise:
                dome.Anticlockwise();
                break;
            case Pulsar.Direction.Idle:
            default:
                dome.Idle();
                break;
            }
        }

        /// <summary>
        /// BeginInvoke queues the change on the control's UI thread and returns at once, so it can
        /// be called from other threads. The visuals update later, in the order the calls were
        /// queued, so the last call wins. Collapsed hides the arrows and removes them from layout.
        /// </summary>
        public void Idle() {
            Dispatcher.BeginInvoke((Action) (() => {
                phArrow_L.Visibility = Visibility.Collapsed;
                phArrow_L_CW.Visibility = Visibility.Collapsed;
                phArrow_L_CCW.Visibility = Visibility.Collapsed;
                phArrow_R.Visibility = Visibility.Collapsed;
                phArrow_R_CW.Visibility = Visibility.Collapsed;
                phArrow_R_CCW.Visibility = Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// Set the visuals to indicate movement in the clockwise direction.
        /// </summary>
        public void Clockwise() {
            // Both side arrows are shown, each with only its clockwise head visible.
            Dispatcher.BeginInvoke((Action) (() => {
                phArrow_L.Visibility = Visibility.Visible;
                phArrow_L_CW.Visibility = Visibility.Visible;
                phArrow_L_CCW.Visibility = Visibility.Collapsed;
                phArrow_R.Visibility = Visibility.Visible;
                phArrow_R_CW.Visibility = Visibility.Visible;
                phArrow_R_CCW.Visibility = Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// Set the visuals to indicate movement in the anticlockwise direction.
        /// </summary>
        public void Anticlockwise() {
            // Mirror of Clockwise: the anticlockwise heads are shown and the clockwise heads are
            // collapsed.
            Dispatcher.BeginInvoke((Action) (() => {
                phArrow_L.Visibility = Visibility.Visible;
                phArrow_L_CW.Visibility = Visibility.Collapsed;
                phArrow_L_CCW.Visibility = Visibility.Visible;
                phArrow_R.Visibility = Visibility.Visible;
                phArrow_R_CW.Visibility = Visibility.Collapsed;
                phArrow_R_CCW.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// Toggle the visibility of the target
        /// </summary>
        public bool TargetVisible {
            get => (bool) GetValue(TargetVisibleProperty);
            set => SetValue(TargetVisibleProperty, value);
        }

        /// <summary>
        /// Gets or sets the angle at which the target is shown.
        /// </summary>
        public double TargetAngle {
            get => (double) GetValue(TargetAngleProperty);
            set => SetValue(TargetAngleProperty, value);
        }

        /// <summary>
        /// Showing the home target also hides the home park icon. Hiding it re-runs CheckParkType,
        /// which shows that icon again only if park equals home. The hide in the visible branch
        /// lasts only until the next CheckParkType call, such as one caused by a home or park
        /// change.
        /// </summary>
        public void SetHomeTargetVisible(bool visible) {
            if (visible) {
                canvasHomeTarget.Visibility = Visibility.Visible;
                iconParkHome.Visibility = Visibility.Collapsed;
            } else {
                canvasHomeTarget.Visibility = Visibility.Collapsed;
                CheckParkType();
            }
        }


        /// <summary>
        /// Toggle the visibility of the home target
        /// </summary>
        public bool HomeTargetVisible {
            get => (bool) GetValue(HomeTargetVisibleProperty);
            set => SetValue(HomeTargetVisibleProperty, value);
        }

        /// <summary>
        /// Fires only when the value actually changes, so the initial false does not run
        /// CheckParkType.
        /// </summary>
        private static void OnHomeTargetVisiblePropertyChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e) {
            (sender as DomeDisplay).SetHomeTargetVisible((sender as DomeDisplay).HomeTargetVisible);
        }

        /// <summary>
        /// Gets or sets if the dome is doing a calibration.
        /// </summary>
        public bool Calibrating {
            get => (bool) GetValue(CalibratingProperty);
            set => SetValue(CalibratingProperty, value);
        }

        public bool ExtraVisible {
            get => (bool) GetValue(ExtraVisibleProperty);
            set => SetValue(ExtraVisibleProperty, value);
        }

        public string Extra {
            get => (string) GetValue(ExtraProperty);
            set => SetValue(ExtraProperty, value);
        }

        /// <summary>
        /// Mod already returns a value that is not negative for finite input, so the result lies in
        /// the 0 to 360 range that CheckParkType compares.
        /// </summary>
        private double ScaleAngle(double angle) {
            double azi = Mod(angle, 360.0);
            if (azi < 0.0) {
                azi = 360 + angle;
            }
            return azi;
        }

        /// <summary>
        /// C# % keeps the sign of the dividend: -30 % 360 is -30, and adding m gives 330.
        /// </summary>
        private double Mod(double x, double m) {
            double r = x % m;
            return r < 0 ? r + m : r;
        }

        /// <summary>
        /// CheckParkType never picks None; SetParkType handles it in its final branch by hiding
        /// every park marker.
        /// </summary>
        private enum ParkType {
            None,
            Home,
            Centre,
            Left,
            Right
        }

        /// <summary>
        /// Home, Centre, Left and Right each leave exactly one of the four park visuals visible and
        /// collapse the rest, so a new classification fully replaces the previous one.
        /// </summary>
        private void SetParkType(ParkType type) {
            if (type == ParkType.Home) {
                parkC.Visibility = Visibility.Collapsed;
                parkOL.Visibility = Visibility.Collapsed;
                parkOR.Visibility = Visibility.Collapsed;
                iconParkHome.Visibility = Visibility.Visible;
            } else if (type == ParkType.Centre) {
                parkC.Visibility = Visibility.Visible;
                parkOL.Visibility = Visibility.Collapsed;
                parkOR.Visibility = Visibility.Collapsed;
                iconParkHome.Visibility = Visibility.Collapsed;
            } else if (type == ParkType.Left) {
                parkC.Visibility = Visibility.Collapsed;
                parkOL.Visibility = Visibility.Visible;
                parkOR.Visibility = Visibility.Collapsed;
                iconParkHome.Visibility = Visibility.Collapsed;
            } else if (type == ParkType.Right) {
                parkC.Visibility = Visibility.Collapsed;
                parkOL.Visibility = Visibility.Collapsed;
                parkOR.Visibility = Visibility.Visible;
                iconParkHome.Visibility = Visibility.Collapsed;
            } else {
                parkC.Visibility = Visibility.Collapsed;
                parkOL.Visibility = Visibility.Collapsed;
                parkOR.Visibility = Visibility.Collapsed;
                iconParkHome.Visibility = Visibility.Collapsed;
            }
        }
    }
}
