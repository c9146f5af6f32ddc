/*
 * Wraps one rotation controller reached through an IConnection, keeping a local copy of its state
 * and settings and raising change notifications for a bound view. A timer polls a status line
 * every 200 ms. UpdateVolitileInfo splits that line into angle, motion, shutter and battery
 * fields, and CheckBatteryData records battery readings that have changed. Settings are read one
 * command at a time through Update and written through Set, which changes the cached field only
 * after the controller acknowledges. Polls and full refreshes share _Lock, and a timer tick that
 * finds it held is skipped rather than queued.
 */
using PrivoNex;
using PrivoNex.App;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Text;
using System.Timers;
using System.IO;
using Timer = System.Timers.Timer;

namespace Pulsar
{
    public class Dome : IDome, INotifyPropertyChanged, IDisposable
    {
        #region Private Member Variables

        /// <summary>
        /// Null after the parameterless constructor; every command and poll goes through it.
        /// </summary>
        IConnection _Connection;
        /// <summary>
        /// Created only by the constructors that take a connection, after their first full refresh.
        /// </summary>
        Timer _Timer;
        /// <summary>
        /// Stays 0 until UpdateVersion succeeds, and picks which status command UpdateVolitileInfo
        /// sends.
        /// </summary>
        double _Version;
        string _Serial;
        string _UID;
        string _HWRev;
        double _Angle;
        int _Encoder;
        DomeState _Status;
        double _Sidereal;
        double _TargetAngle;
        Direction _Direction;
        ShutterState _ShutterStatus;
        RelayState _RelayState;
        /// <summary>
        /// Whole percent, from a poll field sent in tenths and truncated, so 735 becomes 73.
        /// </summary>
        byte _ShutterPercent;
        /// <summary>
        /// Poll field divided by 1000, so 12450 becomes 12.45.
        /// </summary>
        double _ShutterVoltage; // V
        /// <summary>
        /// Also divided by 1000. ShutterCharging is true only while this is above zero.
        /// </summary>
        double _ShutterCurrent;
        double _ShutterTemperature;
        /// <summary>
        /// Taken from the poll as an integer without scaling.
        /// </summary>
        int _ShutterAccCharge;
        // Settings
        double _HomeAngle;
        double _ParkAngle;
        double _Longitude;
        double _Latitude;
        double _TelescopeOffset;
        /// <summary>
        /// Read back as two whitespace-separated numbers, and its X and Y are written one at a
        /// time.
        /// </summary>
        XY _MountOffset;
        double _EncRev;
        double _EncBlade;
        double _EncWheel;
        byte _ShutterTimeout;
        bool _BluetoothBond;
        bool _RelayAutoOpen;
        byte _RelayDelay;
        bool _RelayPolarity;
        bool _RelayWhenMoving;

        // Install Settings
        double _InstallHomeAngle;
        double _InstallLongitude;
        double _InstallLatitude;
        double _InstallTelescopeOffset;
        XY _InstallMountOffset;
        double _InstallEncWheel;

        /// <summary>
        /// Holds one record for each change in battery readings.
        /// </summary>
        List<BatteryData> _BatteryData;
        byte _Contrast;
        /// <summary>
        /// Set true by any poll that gets a reply, and false when a poll throws.
        /// </summary>
        bool _Connected;
        /// <summary>
        /// Flag value from the fourteenth poll field. ShutterLowBattery tests one bit of it.
        /// </summary>
        DomeError _DomeError;

        #endregion

        #region Public Member Variables

        /// <summary>
        /// Raised from the poll thread after a reply with at least nine fields has been parsed.
        /// </summary>
        public EventHandler<EventArgs> NewValues;
        /// <summary>
        /// Raised only for connections built from a D2XXPort, since only that constructor
        /// subscribes to the timeout event.
        /// </summary>
        public EventHandler<EventArgs> Timeout;
        public EventHandler<EventArgs> Reconnected;

        #endregion

        #region Constructors

        /// <summary>
        /// Sets defaults only. It opens no connection, starts no timer and reads nothing, so
        /// callers must not poll or send commands on this instance.
        /// </summary>
        public Dome()
        {
            _Connected = false;
            _BatteryData = new List<BatteryData>();
            _DomeError = DomeError.None;
        }

        /// <summary>
        /// Sets 1000 ms read and write timeouts on the port, wraps it, and fills every cached value
        /// in one pass before the timer exists. The constructor therefore blocks for about thirty
        /// request and reply round trips, and the first timer poll can only come after they finish.
        /// </summary>
        public Dome(D2XXPort port)
            : this()
        {
            port.ReadTimeout = 1000;
            port.WriteTimeout = 1000;

            _Connection = new D2XXConnection(port);
            _Connection.TimeoutStatusChanged += _Connection_TimeoutStatusChanged;
            UpdateAllValues();
            _Timer = new Timer();
            _Timer.Interval = 200;
            _Timer.Elapsed += _Timer_Elapsed;
            _Timer.Start();
            _DomeError = DomeError.None;
        }

        /// <summary>
        /// Same sequence as the port constructor, but it does not hook TimeoutStatusChanged, so
        /// Timeout and Reconnected never fire for a connection passed in this way.
        /// </summary>
        public Dome(IConnection connection)
            : this()
        {
            _Connection = connection;
            UpdateAllValues();
            _Timer = new Timer();
            _Timer.Interval = 200;
            _Timer.Elapsed += _Timer_Elapsed;
            _Timer.Start();
            _DomeError = DomeError.None;
        }

        /// <summary>
        /// A true Reconnecting flag raises Timeout, while false raises Reconnected. Each raise is
        /// skipped when nothing is subscribed.
        /// </summary>
        void _Connection_TimeoutStatusChanged(object sender, TimeoutEventArgs e)
        {
            (e.Reconnecting ? Timeout : Reconnected)?.Invoke(this, new EventArgs());
        }

        #endregion

        #region Public Properties

        public double Angle
        {
            get { return _Angle; }
        }

        public int Encoder
        {
            get { return _Encoder; }
        }

        public DomeState Status
        {
            get { return _Status; }
        }

        public string StatusString
        {
            get
            {
                // Both sidereal states use the same text. String.Format here uses the current
                // culture, so the rate's decimal separator follows the machine settings.
                switch (_Status)
                {
                    case DomeState.Idle:
                        return "Idle";
                    case DomeState.Goto:
                        return "Moving to angle";
                    case DomeState.Sidereal:
                        return string.Format("Rotating at {0}x sidereal", Sidereal);
                    case DomeState.SiderealFP:
                        return string.Format("Rotating at {0}x sidereal", Sidereal);
                    case DomeState.Force_Left:
                        return "Rotating clockwise";
                    case DomeState.Force_Right:
                        return "Rotating anticlockwise";
                    case DomeState.Calibrating:
                        return "Calibrating";
                    case DomeState.Homing:
                        return "Homing";
                }
                // Any state value not listed above, such as an unknown code from the controller,
                // is shown as Idle.
                return "Idle";
            }
        }

        public ShutterState ShutterStatus
        {
            get { return _ShutterStatus; }
        }

        public string ShutterStatusString
        {
            get
            {
                switch (_ShutterStatus)
                {
                    case ShutterState.Unknown:
                        return "Shutter Unknown State";
                    case ShutterState.NotFitted:
                        return "No Shutter";
                    case ShutterState.Open:
                        return "Shutter Open";
                    case ShutterState.Closed:
                        return "Shutter Closed";
                    case ShutterState.Opening:
                        return "Shutter Opening";
                    case ShutterState.Closing:
                        return "Shutter Closing";
                    default:
                        return "Shutter Error";
                }
            }
        }

        public Direction Direction
        {
            get { return _Direction; }
        }

        public double TargetAngle
        {
            get { return _TargetAngle; }
        }

        public bool ShutterPresent
        {
            get { return _ShutterStatus != ShutterState.NotFitted; }
        }

        public bool CanOpen
        {
            get
            {
                // Unknown allows both opening and closing, so a shutter whose position is not
                // known can be driven either way.
                if (ShutterStatus == ShutterState.Closed || ShutterStatus == ShutterState.Closing || ShutterStatus == ShutterState.Unknown)
                    return true;
                return false;
            }
        }

        public bool CanClose
        {
            get
            {
                if (ShutterStatus == ShutterState.Open || ShutterStatus == ShutterState.Opening || ShutterStatus == ShutterState.Unknown)
                    return true;
                return false;
            }
        }

        public double Sidereal
        {
            get { return _Sidereal; }
        }

        public double Version
        {
            get { return _Version; }
        }

        public string Serial
        {
            get { return _Serial; }
        }

        public string UID
        {
            get { return _UID; }
        }

        public string HWRev
        {
            get { return _HWRev; }
        }

        public double HomeAngle
        {
            get { return _HomeAngle; }
            // Writes to the controller first. The getter changes only after an acknowledgement, as
            // Set shows.
            set { Set(ref _HomeAngle, "HOME", value, "HomeAngle"); }
        }

        public double ParkAngle
        {
            get { return _ParkAngle; }
            set { Set(ref _ParkAngle, "PARK", value, "ParkAngle"); }
        }

        public double Longitude
        {
            get { return _Longitude; }
            set { Set(ref _Longitude, "LONGITUDE", value, "Longitude"); }
        }

        public double Latitude
        {
            get { return _Latitude; }
            set { Set(ref _Latitude, "LATITUDE", value, "Latitude"); }
        }

        public double TelescopeOffset
        {
            get { return _TelescopeOffset; }
            set { Set(ref _TelescopeOffset, "TOFFSET", value, "TelescopeOffset"); }
        }

        /// <summary>
        /// Unlike the scalar settings, this goes through SetMountOffset, which sends both axes in
        /// one command.
        /// </summary>
        public XY MountOffset
        {
            get { return _MountOffset; }
            set { SetMountOffset(value); }
        }

        public double EncRev
        {
            get { return _EncRev; }
            set { Set(ref _EncRev, "ENCREV", value, "EncRev"); }
        }

        public double EncBlade
        {
            get { return _EncBlade; }
            set { Set(ref _EncBlade, "ENCBLADE", value, "EncBlade"); }
        }

        public double EncWheel
        {
            get { return _EncWheel; }
            set { Set(ref _EncWheel, "ENCWHEEL", value, "EncWheel"); }
        }

        public byte ShutterTimeout
        {
            get { return _ShutterTimeout; }
            set { Set(ref _ShutterTimeout, "STIMEOUT", value, "ShutterTimeout"); }
        }

        public bool BluetoothBond
        {
            get { return _BluetoothBond; }
            set { Set(ref _BluetoothBond, "BBOND", value, "BluetoothBond"); }
        }

        public bool RelayAutoOpen
        {
            get { return _RelayAutoOpen; }
            set { Set(ref _RelayAutoOpen, "AUTOOPEN", value, "RelayAutoOpen"); }
        }

        public byte RelayDelay
        {
            get { return _RelayDelay; }
            set { Set(ref _RelayDelay, "RDELAY", value, "RelayDelay"); }
        }

        public bool RelayPolarity
        {
            get { return _RelayPolarity; }
            set { Set(ref _RelayPolarity, "RELAYP", value, "RelayPolarity"); }
        }

        public bool RelayWhenMoving
        {
            get { return _RelayWhenMoving; }
            set { Set(ref _RelayWhenMoving, "WHENMOVING", value, "RelayWhenMoving"); }
        }

        public byte Contrast
        {
            get { return _Contrast; }
            set { Set(ref _Contrast, "CONTRAST", value, "Contrast"); }
        }

        public double InstallHomeAngle
        {
            get { return _InstallHomeAngle; }
            set { Set(ref _InstallHomeAngle, "HOME I", value, "InstallHomeAngle"); }
        }

        public double InstallLongitude
        {
            get { return _InstallLongitude; }
            set { Set(ref _InstallLongitude, "LONGITUDE I", value, "InstallLongitude"); }
        }

        public double InstallLatitude
        {
            get { return _InstallLatitude; }
            set { Set(ref _InstallLatitude, "LATITUDE I", value, "InstallLatitude"); }
        }

        public double InstallTelescopeOffset
        {
            get { return _InstallTelescopeOffset; }
            set { Set(ref _InstallTelescopeOffset, "TOFFSET I", value, "InstallTelescopeOffset"); }
        }

        public XY InstallMountOffset
        {
            get { return _InstallMountOffset; }
            set { SetInstallMountOffset(value); }
        }

        public double InstallEncWheel
        {
            get { return _InstallEncWheel; }
            set { Set(ref _InstallEncWheel, "ENCWHEEL I", value, "InstallEncWheel"); }
        }

        public byte ShutterPercent
        {
            get { return _ShutterPercent; }
        }

        public double ShutterVoltage
        {
            get { return _ShutterVoltage; }
        }

        public double ShutterCurrent
        {
            get { return _ShutterCurrent; }
        }

        public bool ShutterCharging
        {
            get { return _ShutterCurrent > 0.0; }
        }

        public double ShutterTemperature
        {
            get { return _ShutterTemperature; }
        }

        public int ShutterAccCharge
        {
            get { return _ShutterAccCharge; }
        }

        public List<BatteryData> BatteryData
        {
            get { return _BatteryData; }
        }

        /// <summary>
        /// When null, battery records stay in memory and nothing is written to disk.
        /// </summary>
        public string BatteryLogPath { get; set; }

        public RelayState RelayState
        {
            get { return _RelayState; }
        }

        public bool CanClearRelay
        {
            // True only while the relay reports ActiveCanOpen and automatic opening is enabled.
            get { return (_RelayState == RelayState.ActiveCanOpen) && (_RelayAutoOpen); }
        }

        public bool Connected
        {
            get { return _Connected; }
        }

        public DomeError DomeError
        {
            get { return _DomeError; }
        }

        public bool ShutterLowBattery
        {
            // True when the low-battery bit is set, whatever other error bits are present.
            get { return ((_DomeError & DomeError.ShutterLowBattery) == DomeError.ShutterLowBattery); }
        }

        #endregion

        #region Public Operations
        /// <summary>
        /// Opens a Dome for each port whose description matches the exact string. Each constructor
        /// runs a full refresh and starts its own timer, so the call blocks for every device found.
        /// </summary>
        public static List<Dome> GetAllDomes()
        {
            List<Dome> Domes = new List<Dome>();
            foreach (D2XXPort port in D2XXPort.GetAvailablePorts(desc => desc.Equals("EvtaNex Rotation")))
                Domes.Add(new Dome(port));
            return Domes;
        }
        #endregion

        #region Private Timer Event Handlers

        /// <summary>
        /// Runs on a thread-pool thread every 200 ms. If a poll or UpdateAllValues still holds
        /// _Lock, TryEnter fails and this tick is dropped rather than waited out, so ticks cannot
        /// pile up behind a slow reply.
        /// </summary>
        void _Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Monitor.TryEnter(_Lock))
            {
                try
                {
                    UpdateVolitileInfo();
                }
                finally
                {
                    Monitor.Exit(_Lock);
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sends a query under _Lock and lets the connection convert the reply into the field. The
        /// notification fires whether or not the read succeeded, and callers here ignore the
        /// returned flag.
        /// </summary>
        private bool Update<T>(ref T field, string line, string notify = null)
            where T : IConvertible
        {
            bool b = false;
            lock (_Lock)
            {
                b = _Connection.SendLineGet(line, ref field);
            }
            if (!string.IsNullOrWhiteSpace(notify))
                NotifyPropertyChanged(notify);
            return b;
        }

        /// <summary>
        /// Sends the command and value separated by a tab, then updates the cached field only on an
        /// acknowledgement. On failure the old value and the UI stay unchanged. For example,
        /// HomeAngle = 12.5 sends "HOME\t12.5".
        /// </summary>
        private bool Set<T>(ref T field, string command, T value, string notify = null)
        {
            // The en-US culture forces a decimal point, so 12.5 never goes out as "12,5".
            string val = Convert.ToString(value, new CultureInfo("en-US"));
            // Convert.ToString gives "True" or "False" for a bool, but the controller is sent 1 or
            // 0.
            if (typeof(T).Equals(typeof(bool)))
            {
                if ((bool)(object)value == true)
                    val = "1";
                else
                    val = "0";
            }
            if (_Connection.SendLineGetAck(string.Format("{0}\t{1}", command, val)))
            {
                field = value;
                if (!string.IsNullOrWhiteSpace(notify))
                    NotifyPropertyChanged(notify);
                return true;
            }
            return false;
        }

        private void CheckBatteryData()
        {
            // Battery readings are not recorded while no shutter is fitted.
            if (ShutterStatus == ShutterState.NotFitted) return;

            // Built from the status, charge, voltage, current and temperature that the poll has
            // just stored.
            BatteryData NewBatteryData = new BatteryData((int)_ShutterStatus, ShutterAccCharge, ShutterVoltage, ShutterCurrent, ShutterTemperature);
            // An empty list always takes the first record. After that, a record is added only when
            // its values differ from the last one, so a steady battery adds nothing.
            if (_BatteryData.Count() == 0 || !_BatteryData.Last().SameDataValues(NewBatteryData))
            {
                _BatteryData.Add(NewBatteryData);
                if (BatteryLogPath != null)
                {
                    // The file is opened and closed for every record, and is created if absent. A
                    // file that cannot be written loses the line, not the rest of the poll.
                    try
                    {
                        using (StreamWriter sw = File.AppendText(BatteryLogPath))
                        {
                            // Columns are time, status code, charge, voltage, current and
                            // temperature, formatted with the current culture.
                            sw.WriteLine(string.Format("{0},{1},{2},{3},{4},{5}",
                                NewBatteryData.Time, NewBatteryData.Status, NewBatteryData.AccCharge,
                                NewBatteryData.Voltage, NewBatteryData.Current, NewBatteryData.Temperature));
                        }
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        // Logs the failure, and the record still stays in _BatteryData.
                        LogManager.WriteLine(ex.ToString());
                    }
                }
            }
        }

        #endregion

        #region Public Operations
        /// <summary>
        /// Re-reads the status line and every setting in sequence. Only the status read holds _Lock
        /// as a whole; each later read takes it for itself in Update, so timer polls can run
        /// between them.
        /// </summary>
        public void UpdateAllValues()
        {
            // This must come before UpdateVersion. See the note on the version test in
            // UpdateVolitileInfo. The lock keeps it apart from the timer's poll.
            lock (_Lock)
                UpdateVolitileInfo();
            // After this succeeds, later polls choose their status command from the new version.
            UpdateVersion();
            UpdateSerial();
            UpdateUID();
            // The only read here that catches a FormatException, leaving HWRev null.
            UpdateHWREV();
            UpdateHomeAngle();
            UpdateParkAngle();
            UpdateLongitude();
            UpdateLatitude();
            UpdateTelescopeOffset();
            UpdateMountOffset();
            UpdateEncRev();
            UpdateEncBlade();
            UpdateEncWheel();
            UpdateShutterTimeout();
            UpdateInstallHomeAngle();
            UpdateInstallLongitude();
            UpdateInstallLatitude();
            UpdateInstallTelescopeOffset();
            UpdateInstallMountOffset();
            UpdateInstallEncWheel();
            UpdateBluetoothBond();
            UpdateRelayAutoOpen();
            UpdateRelayPolarity();
            UpdateRelayWhenMoving();
            UpdateRelayDelay();
            UpdateContrast();
        }

        /// <summary>
        /// Refreshes only the general settings. It skips status, identity, install values, relay
        /// settings and contrast.
        /// </summary>
        public void UpdateDisplayChangableValues()
        {
            UpdateHomeAngle();
            UpdateParkAngle();
            UpdateLongitude();
            UpdateLatitude();
            UpdateTelescopeOffset();
            UpdateMountOffset();
            UpdateEncRev();
            UpdateEncBlade();
            UpdateEncWheel();
            UpdateShutterTimeout();
            UpdateBluetoothBond();
        }

        /// <summary>
        /// Lines end in a bare carriage return and are indented by tabs inside a Dome tag. Values
        /// use the current culture.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            string tabs = "\t";
            sb.AppendFormat("{0}<Dome>\r", tabs);
            sb.AppendFormat("{0}\tPort:{1}\r", tabs, _Connection.PortName);
            sb.AppendFormat("{0}\tSerial:{1}\r", tabs, Serial);
            sb.AppendFormat("{0}\tUID:{1}\r", tabs, UID);
            sb.AppendFormat("{0}\tVersion:{1}\r", tabs, Version);
            sb.AppendFormat("{0}\tHardware Revision:{1}\r", tabs, HWRev);
            sb.AppendFormat("{0}\tAngle:{1}\r", tabs, Angle);
            sb.AppendFormat("{0}\tSidereal:{1}\r", tabs, Sidereal);
            sb.AppendFormat("{0}\tHome Angle:{1}\r", tabs, HomeAngle);
            sb.AppendFormat("{0}\tPark Angle:{1}\r", tabs, ParkAngle);
            sb.AppendFormat("{0}\tTelescope Offset:{1}\r", tabs, TelescopeOffset);
            sb.AppendFormat("{0}\tMount Offset X:{1} Y:{2}\r", tabs, MountOffset.X, MountOffset.Y);
            sb.AppendFormat("{0}\tEncoder Revolution:{1}\r", tabs, EncRev);
            sb.AppendFormat("{0}\tEncoder Blade:{1}\r", tabs, EncBlade);
            sb.AppendFormat("{0}\tEncoder Wheel:{1}\r", tabs, EncWheel);
            sb.AppendFormat("{0}\tInstall Home Angle:{1}\r", tabs, InstallHomeAngle);
            sb.AppendFormat("{0}\tInstall Telescope Offset:{1}\r", tabs, InstallTelescopeOffset);
            sb.AppendFormat("{0}\tInstall Mount Offset X:{1} Y:{2}\r", tabs, InstallMountOffset.X, InstallMountOffset.Y);
            sb.AppendFormat("{0}\tInstall Encoder Wheel: {1}\r", tabs, InstallEncWheel);
            sb.AppendFormat("{0}\tStatus:{1}\r", tabs, Status);
            sb.AppendFormat("{0}\tShutter Status:{1}\r", tabs, ShutterStatus);
            sb.AppendFormat("{0}\tShutter Percent:{1}\r", tabs, ShutterPercent);
            sb.AppendFormat("{0}\tShutter Voltage:{1}\r", tabs, ShutterVoltage);
            sb.AppendFormat("{0}\tShutter Current:{1}\r", tabs, ShutterCurrent);
            sb.AppendFormat("{0}\tShutter Timeout:{1}\r", tabs, ShutterTimeout);
            sb.AppendFormat("{0}\tBluetooth Bond:{1}\r", tabs, BluetoothBond);
            sb.AppendFormat("{0}</Dome>\r", tabs);
            return sb.ToString();
        }

        #endregion

        #region IDome Members

        /// <summary>
        /// Returns the shared connection, so callers can send commands outside this class without
        /// going through _Lock.
        /// </summary>
        public PrivoNex.IConnection GetConnection()
        {
            return _Connection;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Stops the poll; the connection stays with whoever opened it.
        /// </summary>
        public void Dispose()
        {
            // The null check covers instances made with the parameterless constructor, which have
            // no timer.
            _Timer?.Stop();
        }
        #endregion

        #region Commands

        /// <summary>
        /// Any failed read, including a timeout or a reply that cannot be converted, ends up as a
        /// TimeoutException.
        /// </summary>
        public uint GetButtonState()
        {
            uint b = 0;
            // The reply is converted straight into an unsigned integer.
            if (_Connection.SendLineGet("BUTTONS ?", ref b))
                return b;
            throw new TimeoutException();
        }

        public void SetContrastPoint()
        {
            _Connection.SendLineGetAck("CONTRAST S");
        }

        /// <summary>
        /// The angle is formatted with en-US, so it always has a decimal point. Like the other
        /// commands, the acknowledgement result is thrown away, so the caller cannot tell whether
        /// the controller accepted it.
        /// </summary>
        public void GoToAngle(double angle)
        {
            _Connection.SendLineGetAck(string.Format(new CultureInfo("en-US"), "GO {0}", angle));
        }

        /// <summary>
        /// Sends the rate as a number, while the L, R and S forms below request fixed actions.
        /// </summary>
        public void RotateAtSpeed(double siderial)
        {
            _Connection.SendLineGetAck(string.Format(new CultureInfo("en-US"), "ROT {0}", siderial));
        }

        public void RotateLeft()
        {
            _Connection.SendLineGetAck("ROT L");
        }

        public void RotateRight()
        {
            _Connection.SendLineGetAck("ROT R");
        }

        public void RotateStop()
        {
            _Connection.SendLineGetAck("ROT S");
        }

        public void FindHome()
        {
            _Connection.SendLineGetAck("GO H");
        }

        public void Park()
        {
            _Connection.SendLineGetAck("GO P");
        }

        public void Stop()
        {
            _Connection.SendLineGetAck("STOP");
        }

        public void Open()
        {
            _Connection.SendLineGetAck("OPEN");
        }

        public void Close()
        {
            _Connection.SendLineGetAck("CLOSE");
        }

        public void Calibrate()
        {
            _Connection.SendLineGetAck("CALIBRATE");
        }

        /// <summary>
        /// The full refresh after the restore pulls the restored settings back into the cached
        /// fields and notifies every bound property.
        /// </summary>
        public void RestoreToInstall()
        {
            _Connection.SendLineGetAck("RESTORE");
            UpdateAllValues();
        }

        public void ClearRelay()
        {
            _Connection.SendLineGetAck("CLEARRM");
        }

        #endregion

        #region Private Update Values

        private void UpdateVolitileInfo()
        {
            try
            {
                string r;
                // _Version is 0 until UpdateVersion has read it, so the poll in the constructor
                // always sends "V". "V 1" is used only once the version is at least 1.49.
                if (_Version >= 1.49)
                    r = _Connection.SendLineGetLine("V 1");
                else
                    r = _Connection.SendLineGetLine("V");
                // A null reply returns without touching _Connected, so the flag keeps whatever the
                // last successful or failing poll set.
                if (r == null) return;
                _Connected = true;
                NotifyPropertyChanged("Connected");

                // Split(null) splits on any whitespace and keeps empty entries, so repeated spaces
                // shift the field positions.
                string[] split = r.Split(null);
                // A reply with fewer than nine fields updates nothing but still counts as
                // connected. Nine to eleven fields update only the core values.
                if (split.Count() >= 9)
                {
                    _Angle = Convert.ToDouble(split[0], new CultureInfo("en-US"));
                    _Status = (DomeState)Convert.ToInt32(split[1], new CultureInfo("en-US"));
                    _Sidereal = Convert.ToDouble(split[2], new CultureInfo("en-US"));
                    _TargetAngle = Convert.ToDouble(split[3], new CultureInfo("en-US"));
                    _Direction = (Direction)Convert.ToByte(split[4], new CultureInfo("en-US"));
                    _ShutterStatus = (ShutterState)Convert.ToInt32(split[5], new CultureInfo("en-US"));
                    // A value of -1 leaves the previous percentage in place.
                    if (split[6] != "-1")
                        _ShutterPercent = (byte)((Convert.ToDouble(split[6], new CultureInfo("en-US"))) / 10.0);

                    _ShutterVoltage = Convert.ToDouble(split[7], new CultureInfo("en-US")) / 1000.0;
                    _ShutterCurrent = Convert.ToDouble(split[8], new CultureInfo("en-US")) / 1000.0;

                    // Twelve or more fields add the encoder, temperature and charge, then a
                    // battery check. The battery check runs only here, after all five inputs are
                    // current.
                    if (split.Count() >= 12)
                    {
                        _Encoder = Convert.ToInt32(split[9], new CultureInfo("en-US"));
                        NotifyPropertyChanged("Encoder");

                        // Parsed as an integer before scaling, so "23500" becomes 23.5, while a
                        // value with a decimal point throws.
                        _ShutterTemperature = Convert.ToInt32(split[10], new CultureInfo("en-US")) / 1000.0;
                        NotifyPropertyChanged("ShutterTemperature");

                        _ShutterAccCharge = Convert.ToInt32(split[11], new CultureInfo("en-US"));
                        NotifyPropertyChanged("ShutterAccCharge");

                        CheckBatteryData();

                        // The relay state and error flags each need one more field, so a
                        // thirteen-field reply updates the relay but leaves DomeError unchanged.
                        if (split.Count() >= 13)
                        {
                            _RelayState = (RelayState)Convert.ToInt32(split[12], new CultureInfo("en-US"));
                            NotifyPropertyChanged("RelayState");
                            NotifyPropertyChanged("CanClearRelay");
                        }
                        if (split.Count() >= 14)
                        {
                            _DomeError = (DomeError)Convert.ToUInt32(split[13], new CultureInfo("en-US"));
                            NotifyPropertyChanged("DomeError");
                            NotifyPropertyChanged("ShutterLowBattery");
                        }
                    }

                    // These notifications run on the timer thread during polls, so UI handlers
                    // must marshal to their own thread.
                    NotifyPropertyChanged("Angle");
                    NotifyPropertyChanged("Status");
                    NotifyPropertyChanged("ShutterStatus");
                    NotifyPropertyChanged("ShutterStatusString");
                    NotifyPropertyChanged("Direction");
                    NotifyPropertyChanged("ShutterBattery");
                    NotifyPropertyChanged("Sidereal");
                    NotifyPropertyChanged("StatusString");
                    NotifyPropertyChanged("CanOpen");
                    NotifyPropertyChanged("CanClose");
                    NotifyPropertyChanged("TargetAngle");
                    NotifyPropertyChanged("ShutterPercent");
                    NotifyPropertyChanged("ShutterVoltage");
                    NotifyPropertyChanged("ShutterCurrent");
                    NotifyPropertyChanged("ShutterCharging");
                    NotifyPropertyChanged("ShutterPresent");

                    if (NewValues != null)
                        NewValues(this, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(ex.ToString());
                _Connected = false;
                NotifyPropertyChanged("Connected");
            }
        }

        private void UpdateVersion()
        {
            // Feeds the version test in UpdateVolitileInfo, so it must succeed before polls switch
            // to "V 1".
            Update(ref _Version, "VER", "Version");
        }

        private void UpdateSerial()
        {
            Update(ref _Serial, "SERIAL", "Serial");
        }

        private void UpdateUID()
        {
            Update(ref _UID, "UID", "UID");
        }

        private void UpdateHWREV()
        {
            try
            {
                Update(ref _HWRev, "HWREV", "HWRev");
            }
            catch (FormatException)
            {
                _HWRev = null;
            }
        }

        private void UpdateHomeAngle()
        {
            Update(ref _HomeAngle, "HOME", "HomeAngle");
        }

        private void UpdateParkAngle()
        {
            Update(ref _ParkAngle, "PARK", "ParkAngle");
        }

        private void UpdateLongitude()
        {
            Update(ref _Longitude, "LONGITUDE", "Longitude");
        }

        private void UpdateLatitude()
        {
            Update(ref _Latitude, "LATITUDE", "Latitude");
        }

        private void UpdateTelescopeOffset()
        {
            Update(ref _TelescopeOffset, "TOFFSET", "TelescopeOffset");
        }

        private void UpdateContrast()
        {
            Update(ref _Contrast, "CONTRAST", "Contrast");
        }

        private void UpdateMountOffset()
        {
            string value = null;
            // Reads a single reply line holding both axes.
            if (_Connection.SendLineGet("MOFFSET", ref value))
            {
                string[] split = value.Split(null);
                // With fewer than two values the old offset is kept, but the change is still
                // notified.
                if (split.Count() >= 2)
                {
                    _MountOffset.X = Convert.ToDouble(split[0], new CultureInfo("en-US"));
                    _MountOffset.Y = Convert.ToDouble(split[1], new CultureInfo("en-US"));
                }
                NotifyPropertyChanged("MountOffset");
            }
        }

        private void SetMountOffset(XY offset)
        {
            // Sends both axes in one line, separated by two spaces, for example "MOFFSET 1.5  -2".
            if (_Connection.SendLineGetAck(string.Format(new CultureInfo("en-US"), "MOFFSET {0}  {1}", offset.X, offset.Y)))
            {
                // Replaces the whole offset only after the acknowledgement, so a refused write
                // leaves the old offset.
                _MountOffset = offset;
                NotifyPropertyChanged("MountOffset");
            }
        }

        private void UpdateEncRev()
        {
            Update(ref _EncRev, "ENCREV", "EncRev");
        }

        private void UpdateEncBlade()
        {
            Update(ref _EncBlade, "ENCBLADE", "EncBlade");
        }

        private void UpdateEncWheel()
        {
            Update(ref _EncWheel, "ENCWHEEL", "EncWheel");
        }

        private void UpdateShutterTimeout()
        {
            Update(ref _ShutterTimeout, "STIMEOUT", "ShutterTimeout");
        }

        private void UpdateBluetoothBond()
        {
            Update(ref _BluetoothBond, "BBOND", "BluetoothBond");
        }

        private void UpdateRelayAutoOpen()
        {
            Update(ref _RelayAutoOpen, "AUTOOPEN", "RelayAutoOpen");
        }

        private void UpdateRelayPolarity()
        {
            Update(ref _RelayPolarity, "RELAYP", "RelayPolarity");
        }

        private void UpdateRelayWhenMoving()
        {
            Update(ref _RelayWhenMoving, "WHENMOVING", "RelayWhenMoving");
        }

        private void UpdateRelayDelay()
        {
            Update(ref _RelayDelay, "RDELAY", "RelayDelay");
        }

        private void UpdateInstallHomeAngle()
        {
            Update(ref _InstallHomeAngle, "HOME I", "InstallHomeAngle");
        }

        private void UpdateInstallLongitude()
        {
            Update(ref _InstallLongitude, "LONGITUDE I", "InstallLongitude");
        }

        private void UpdateInstallLatitude()
        {
            Update(ref _InstallLatitude, "LATITUDE I", "InstallLatitude");
        }

        private void UpdateInstallTelescopeOffset()
        {
            Update(ref _InstallTelescopeOffset, "TOFFSET I", "InstallTelescopeOffset");
        }

        private void UpdateInstallMountOffset()
        {
            string value = null;
            // Same parsing as UpdateMountOffset, but for the install copy, selected by the
            // trailing I.
            if (_Connection.SendLineGet("MOFFSET I", ref value))
            {
                string[] split = value.Split(null);
                if (split.Count() >= 2)
                {
                    _InstallMountOffset.X = Convert.ToDouble(split[0], new CultureInfo("en-US"));
                    _InstallMountOffset.Y = Convert.ToDouble(split[1], new CultureInfo("en-US"));
                }
                NotifyPropertyChanged("InstallMountOffset");
            }
        }

        private void SetInstallMountOffset(XY offset)
        {
            if (_Connection.SendLineGetAck(string.Format(new CultureInfo("en-US"), "MOFFSET I {0}  {1}", offset.X, offset.Y)))
            {
                _InstallMountOffset = offset;
                NotifyPropertyChanged("InstallMountOffset");
            }
        }

        private void UpdateInstallEncWheel()
        {
            Update(ref _InstallEncWheel, "ENCWHEEL I", "InstallEncWheel");
        }

        #endregion

        #region Private Member Values

        /// <summary>
        /// Field initializers run before any constructor body, so this exists before the
        /// constructors call UpdateAllValues even though it is declared last.
        /// </summary>
        private object _Lock = new object();

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event synchronously on the calling thread, so polls notify on the timer
        /// thread and setters notify on the caller's thread.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
