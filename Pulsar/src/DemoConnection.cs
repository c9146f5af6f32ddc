/*
 * Simulates a dome controller in memory behind IConnection: each request first advances rotation,
 * shutter and calibration by the wall-clock time since the previous request, then answers the line
 * from fixed replies, motion commands or a settings table. Nothing runs between requests, so the
 * simulated dome only moves when it is polled. State is read and changed under one lock, and Print
 * is raised outside it with the line and its reply.
 */
using PrivoNex;
using PrivoNex.Util;
using Pulsar.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Pulsar
{
    /// <summary>
    /// A simulated dome controller: answers the lines that Dome sends with state kept in memory.
    /// Movement follows the time elapsed between requests.
    /// </summary>
    public class DemoConnection : IConnection
    {
        /// <summary>
        /// At ROTATE_RATE, a 90 degree goto needs 9 seconds between requests; at SIDEREAL_RATE, a
        /// rate of 1 turns 360 degrees in 86164 seconds.
        /// </summary>
        private const double ROTATE_RATE = 10;                 // degrees per second
        private const double SIDEREAL_RATE = 360.0 / 86164.0;  // degrees per second at 1x sidereal
        private const double SHUTTER_SECONDS = 5;
        private const double CALIBRATE_SECONDS = 5;

        private static readonly CultureInfo EnUs = new CultureInfo("en-US");

        private readonly object _Lock = new object();
        /// <summary>
        /// The number of space-separated words in each value sets how many values a write must
        /// carry, so MOFFSET takes two. Keys ending in " I" hold the values that RESTORE copies
        /// back.
        /// </summary>
        private readonly Dictionary<string, string> _Settings = new Dictionary<string, string>
        {
            ["HOME"] = "0", ["PARK"] = "180", ["LONGITUDE"] = "-1.5", ["LATITUDE"] = "52.5",
            ["TOFFSET"] = "0", ["MOFFSET"] = "0 0", ["ENCREV"] = "10000", ["ENCBLADE"] = "20",
            ["ENCWHEEL"] = "50", ["STIMEOUT"] = "60", ["BBOND"] = "0", ["AUTOOPEN"] = "0",
            ["RELAYP"] = "0", ["WHENMOVING"] = "0", ["RDELAY"] = "5", ["CONTRAST"] = "128",
            ["HOME I"] = "0", ["LONGITUDE I"] = "-1.5", ["LATITUDE I"] = "52.5",
            ["TOFFSET I"] = "0", ["MOFFSET I"] = "0 0", ["ENCWHEEL I"] = "50",
        };

        /// <summary>
        /// _Last is the time of the previous Advance, and the shutter and calibration deadlines are
        /// measured from it. _Travel sums signed rotation without wrapping, for the encoder count.
        /// </summary>
        private DateTime _Last = DateTime.Now;
        private double _Angle = 0;
        private double _Travel = 0;
        private DomeState _Status = DomeState.Idle;
        private double _Sidereal = 1;
        /// <summary>
        /// -1 means there is no goto target.
        /// </summary>
        private double _Target = -1;
        private Direction _Direction = Direction.Idle;
        private ShutterState _Shutter = ShutterState.Closed;
        private DateTime _ShutterDone;
        private DateTime _CalibrateDone;
        private RelayState _Relay = RelayState.Inactive;

        public event EventHandler<TimeoutEventArgs> TimeoutStatusChanged;
        public event EventHandler<PrintEventArgs> Print;

        public string PortName
        {
            get { return "Demo"; }
        }

        public string SendLineGetLine(string line)
        {
            string reply;
            // Advancing and answering under one lock gives concurrent callers a consistent state
            // and elapsed time.
            lock (_Lock)
            {
                Advance(DateTime.Now);
                reply = Answer(line);
            }
            Print?.Invoke(this, new PrintEventArgs(line, reply));
            return reply;
        }

        public bool SendLineGet<T>(string line, ref T result) where T : IConvertible
        {
            try
            {
                // A reply that does not convert, such as "E" read as a double, gives false and
                // leaves result unchanged.
                result = TypeConvert.FromStringTo<T>(SendLineGetLine(line));
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                return false;
            }
        }

        public bool SendLineGetAck(string line)
        {
            return SendLineGetLine(line) == "A";
        }

        public bool SendLine(string line)
        {
            SendLineGetLine(line);
            return true;
        }

        public bool ReadLine(ref string result)
        {
            return false;
        }

        public void ClearBuffers()
        {
        }

        public void Dispose()
        {
        }

        private string Answer(string line)
        {
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // A second word "I" selects the install copy: "HOME I 10" gives the key "HOME I" and
            // the values ["10"].
            string key = words.Length > 1 && words[1] == "I" ? words[0] + " I" : words.FirstOrDefault();
            string[] values = words.Skip(key == null ? 0 : key.Split(' ').Length).ToArray();

            // Whole-line matches come first, so "GO H" homes, while "GO 90" falls through to the
            // numeric parse below.
            switch (line)
            {
                case "VER": return "1.52";
                case "SERIAL": return "DEMO0001";
                case "UID": return "0000DE30";
                case "HWREV": return "A";
                case "V":
                case "V 1": return Volatile();
                case "BUTTONS ?": return "0";
                case "CONTRAST S": return "A";
                case "STOP":
                case "ROT S": return Stop();
                case "ROT L": return Rotate(DomeState.Force_Left, Direction.Clockwise);
                case "ROT R": return Rotate(DomeState.Force_Right, Direction.Anticlockwise);
                case "GO H": return GoTo(Number(_Settings["HOME"]), DomeState.Homing);
                case "GO P": return GoTo(Number(_Settings["PARK"]), DomeState.Goto);
                case "OPEN": return MoveShutter(ShutterState.Opening);
                case "CLOSE": return MoveShutter(ShutterState.Closing);
                case "CALIBRATE":
                    _Status = DomeState.Calibrating;
                    // Calibration ends on the first request at or after this time.
                    _CalibrateDone = _Last.AddSeconds(CALIBRATE_SECONDS);
                    return "A";
                case "RESTORE":
                    // The keys are copied to a list first, so the dictionary is not enumerated
                    // while it is written.
                    foreach (string install in _Settings.Keys.Where(k => k.EndsWith(" I")).ToList())
                        _Settings[install.Substring(0, install.Length - 2)] = _Settings[install];
                    return "A";
                case "CLEARRM":
                    _Relay = RelayState.Inactive;
                    return "A";
            }

            double number;
            if (words.Length == 2 && words[0] == "GO" && double.TryParse(words[1], NumberStyles.Float, EnUs, out number))
                return GoTo(number, DomeState.Goto);
            if (words.Length == 2 && words[0] == "ROT" && double.TryParse(words[1], NumberStyles.Float, EnUs, out number))
                return Sidereal(number);
            // Unknown keys and empty lines get "E".
            if (key == null || !_Settings.ContainsKey(key))
                return "E";

            // A setting is read by its name alone and written with its value(s) after it.
            int count = _Settings[key].Split(' ').Length;
            if (values.Length == 0)
                return _Settings[key];
            // "MOFFSET 1.5  -2" splits into two values and is stored as "1.5 -2"; "MOFFSET 1.5"
            // gives "E".
            if (values.Length != count || !values.All(v => double.TryParse(v, NumberStyles.Float, EnUs, out number)))
                return "E";
            _Settings[key] = string.Join(" ", values);
            return "A";
        }

        private string Volatile()
        {
            // Uses total travel, so the count can be negative: 36 degrees with ENCREV 10000 gives
            // 1000.
            int encoder = (int)Math.Round(_Travel / 360 * Number(_Settings["ENCREV"]));
            bool shutterMoving = _Shutter == ShutterState.Opening || _Shutter == ShutterState.Closing;
            // The fields are joined by spaces in a fixed order; the target appears only during a
            // goto or homing, and -1.0 otherwise.
            object[] fields =
            {
                _Angle.ToString("0.0", EnUs), (int)_Status, _Sidereal.ToString(EnUs),
                (_Status == DomeState.Goto || _Status == DomeState.Homing ? _Target : -1).ToString("0.0", EnUs),
                (int)_Direction, (int)_Shutter, 850, 12600, shutterMoving ? -900 : 0, encoder, 21500, 0,
                (int)_Relay, 0
            };
            return string.Join(" ", fields);
        }

        private void Advance(DateTime now)
        {
            // The first request measures from construction.
            double seconds = (now - _Last).TotalSeconds;
            _Last = now;

            switch (_Status)
            {
                case DomeState.Goto:
                case DomeState.Homing:
                    // The short way round: the signed difference lies in [-180, 180).
                    double difference = Functions.Mod(_Target - _Angle + 180, 360) - 180;
                    double step = ROTATE_RATE * seconds;
                    // When the remaining distance fits within this step, the dome lands on the
                    // target and stops. For 3 seconds the step is 30, so a target 20 degrees away
                    // is reached; from 350 to 10 the difference is 20, so the dome turns
                    // clockwise.
                    if (Math.Abs(difference) <= step)
                    {
                        Move(difference);
                        Stop();
                    }
                    else
                    {
                        _Direction = difference > 0 ? Direction.Clockwise : Direction.Anticlockwise;
                        Move(Math.Sign(difference) * step);
                    }
                    break;
                case DomeState.Force_Left:
                    // Force_Left increases the angle and Force_Right decreases it.
                    Move(ROTATE_RATE * seconds);
                    break;
                case DomeState.Force_Right:
                    Move(-ROTATE_RATE * seconds);
                    break;
                case DomeState.Sidereal:
                    Move(_Sidereal * SIDEREAL_RATE * seconds);
                    break;
                case DomeState.Calibrating:
                    if (now >= _CalibrateDone)
                        _Status = DomeState.Idle;
                    break;
            }

            // The shutter finishes on the first request at or after its deadline.
            if (_Shutter == ShutterState.Opening && now >= _ShutterDone)
                _Shutter = ShutterState.Open;
            if (_Shutter == ShutterState.Closing && now >= _ShutterDone)
                _Shutter = ShutterState.Closed;
        }

        private void Move(double degrees)
        {
            // The angle wraps, but travel keeps accumulating.
            _Angle = Functions.Mod(_Angle + degrees, 360);
            _Travel += degrees;
        }

        private string Stop()
        {
            _Status = DomeState.Idle;
            _Direction = Direction.Idle;
            // Clearing the target makes Volatile report -1.
            _Target = -1;
            return "A";
        }

        private string Rotate(DomeState state, Direction direction)
        {
            _Status = state;
            _Direction = direction;
            return "A";
        }

        private string GoTo(double angle, DomeState state)
        {
            // The target is normalised, so "GO 370" aims at 10 degrees.
            _Target = Functions.Mod(angle, 360);
            _Status = state;
            return "A";
        }

        private string Sidereal(double rate)
        {
            // The rate is kept even when it is zero, so Volatile still reports it; a negative rate
            // turns anticlockwise.
            _Sidereal = rate;
            if (rate == 0)
                return Stop();
            return Rotate(DomeState.Sidereal, rate > 0 ? Direction.Clockwise : Direction.Anticlockwise);
        }

        private string MoveShutter(ShutterState state)
        {
            _Shutter = state;
            // Advance has just set _Last to now, so the move takes 5 seconds from this request,
            // and a repeated OPEN or CLOSE restarts it.
            _ShutterDone = _Last.AddSeconds(SHUTTER_SECONDS);
            return "A";
        }

        private static double Number(string text)
        {
            // Throws when a setting is not a number; writes are accepted only after each value
            // parses.
            return double.Parse(text, EnUs);
        }
    }
}
