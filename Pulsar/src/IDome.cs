using System;
using System.Linq;
using System.Text;

namespace Pulsar
{
    public enum Direction
    {
        Idle,
        Clockwise,
        Anticlockwise,
    }

    /// <summary>
    /// States used when moving
    /// </summary>
    public enum DomeState
    {
        Idle,
        Goto,
        Sidereal,
        SiderealFP,
        Force_Left,
        Force_Right,
        /// <summary>
        /// The explicit numbers leave 6 and 7 unused, so values must match the controller's
        /// numbering and not be renumbered.
        /// </summary>
        Calibrating = 8,
        Homing = 9
    }

    /// <summary>
    /// States which the shutter can be in.
    /// </summary>
    public enum ShutterState
    {
        Open,
        Closed,
        Opening,
        Closing,
        Error,
        Unknown,
        NotFitted
    }

    /// <summary>
    /// Values are bit flags, so several errors can be present at once and are tested with HasFlag
    /// or a mask.
    /// </summary>
    [Flags]
    public enum DomeError
    {
        None = 0,
        ShutterLimits = 0x01,
        ShutterBatteryIC = 0x02,
        ShutterLowBattery = 0x04
    }

    /// <summary>
    /// Common interface to a dome controller covering state, preferences, shutter telemetry, the
    /// relay and motion commands.
    /// </summary>
    public interface IDome
    {
        /// <summary>
        /// Gets the current dome angle from the home position. This should always be between 0 and 360. Blind to wrapping
        /// </summary>
        double Angle { get; }
        /// <summary>
        /// Gets the number of encoder ticks since the start up.
        /// </summary>
        int Encoder { get; }
        DomeState Status { get; }  //what the dome is doing
        string StatusString { get; } //what it is doing as a string
        ShutterState ShutterStatus { get; } //what the shutter is doing
        string ShutterStatusString { get; } //string equvialent
        Direction Direction { get; } //What direction is the dome moving
        /// <summary>
        /// Gets the (absolute) target angle if the dome is moving. returns -1 when not moving
        /// </summary>
        double TargetAngle { get; }

        bool ShutterPresent { get; }
        bool CanOpen { get; }
        bool CanClose { get; }

        double Sidereal { get; }
        double Version { get; }
        string Serial { get; }
        string UID { get; }
        string HWRev { get; }

        //Preferences
        double HomeAngle { get; set; }
        double ParkAngle { get; set; }

        double Longitude { get; set; }
        double Latitude { get; set; }
        double TelescopeOffset { get; set; }
        XY MountOffset { get; set; }

        double EncRev { get; set; }
        double EncBlade { get; set; }
        double EncWheel { get; set; }

        byte ShutterTimeout { get; set; }
        bool BluetoothBond { get; set; }
        byte ShutterPercent { get; }
        double ShutterVoltage { get; }
        double ShutterCurrent { get; }
        bool ShutterCharging { get; }
        double ShutterTemperature { get; }

        int ShutterAccCharge { get; }
        RelayState RelayState { get; }
        bool CanClearRelay { get; }

        void ClearRelay();
        bool RelayAutoOpen { get; set; }
        bool RelayPolarity { get; set; }
        bool RelayWhenMoving { get; set; }
        byte RelayDelay { get; set; }

        //Control
        void GoToAngle(double angle);
        /// <summary>
        /// Rate is given in sidereal units, matching the Sidereal property.
        /// </summary>
        void RotateAtSpeed(double siderial);
        void RotateLeft();
        void RotateRight();
        void RotateStop();
        void FindHome();
        void Park();
        void Stop();
        void Open();
        void Close();
        void Calibrate();
        void RestoreToInstall();


        void UpdateDisplayChangableValues();


    }

    /// <summary>
    /// Relay progress runs in order from Inactive to Active to ActiveCanOpen, as the comments on
    /// each value describe.
    /// </summary>
    public enum RelayState
    {
        Inactive, //not expecting the kick
        Active, //should have kicked or is waiting for it
        ActiveCanOpen //kicked and allowed to be opened depending on polarity, timer, and if moving allowed

    }

}
