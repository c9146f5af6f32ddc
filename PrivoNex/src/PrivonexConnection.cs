/*
 * IConnection for SerialPort
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Globalization;
using PrivoNex.Update;

namespace PrivoNex
{
    /// <summary>
    /// IConnection implementation of our serial protocol
    /// </summary>
    public class PrivonexConnection : IDisposable, IConnection, IUpdatePort
    {
        private System.IO.Ports.SerialPort _Port;   //Serial port that is wrapped
        private object _Lock;                       //Thread lock
        /// <summary>
        /// Nothing in this class sets this true, since TimeOutIncrement is empty here.
        /// </summary>
        private bool _Reconnecting;                 //Command inside here says if it is current reconnecting
        private const int TIMEOUT_THRES = 5;        //Number of times getting timed out in a row before reconnection code is activated
        public event EventHandler<PrintEventArgs> Print;
        /// <summary>
        /// Port Name
        /// </summary>
        public string PortName { get { return _Port.PortName; } }
        /// <summary>
        /// Gets/Sets serial port read timeout
        /// </summary>
        public int ReadTimeout { get { return _Port.ReadTimeout; } set { _Port.ReadTimeout = value; } }
        /// <summary>
        /// Gets/Sets serial port write timeout
        /// </summary>
        public int WriteTimeout { get { return _Port.WriteTimeout; } set { _Port.WriteTimeout = value; } }

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="portName">Port Name of Serial Port</param>
        public PrivonexConnection(string portName)
        {
            // Opens the port immediately, so construction throws if the port is in use or missing.
            _Port = new SerialPort(portName)
            {
                BaudRate = 115200,
                Parity = System.IO.Ports.Parity.None,
                StopBits = System.IO.Ports.StopBits.One,
                NewLine = "\r",
                ReadTimeout = 500,
                WriteTimeout = 500

            };
            _Port.Open();
            _Lock = new object();
            _Reconnecting = false;
            // Open throws on failure, so this check only guards against a port that reports closed
            // after a successful open.
            if (!_Port.IsOpen) throw new ArgumentException("Port is not open");
            // The timer is wired but never started, because TimeOutIncrement below does nothing.
            _TimeoutTimer.Interval = 1000;
            _TimeoutTimer.Stop();
            _TimeoutTimer.Elapsed += TimeoutTimer_Tick;
        }

        private void _Port_Print(object sender, PrintEventArgs e)
        {
            Print?.Invoke(sender, e);
        }

        public bool TryOpen()
        {
            if(!_Port.IsOpen)
            {
                // Open failures are swallowed; callers learn the result only from the returned
                // IsOpen.
                try
                {
                    _Port.Open();
                }
                catch
                {

                }
            }
            return _Port.IsOpen;
        }

        /// <summary>
        /// Change the serial port baud rate, the object most likely will have to be reinitialized afterwards
        /// </summary>
        /// <param name="newBaud">New baud</param>
        public void ChangeBaudRate(int newBaud)
        {
            // The port is closed before the change and reopened after, so any unread input is
            // lost.
            if (_Port.IsOpen)
            {
                //Restart the port by closing it and opening it again after the change
                _Port.Close();
            }
            Baud(newBaud);
            TryOpen();
        }

        /// <summary>
        /// Returns the port name of the connection
        /// </summary>
        /// <returns>The port name</returns>
        public string Description()
        {
            return _Port.PortName;
        }

        /// <summary>
        /// Changes the baud rate of the serial port
        /// </summary>
        /// <param name="baud">New baud rate</param>
        /// <returns></returns>
        public bool Baud(int baud)
        {
            lock (_Lock)
            {
                _Port.BaudRate = baud;
                return true;
            }
        }


        public void WriteLine(string line)
        {
            SendLine(line);
        }
        /// <summary>
        /// A timeout is rethrown as TimeoutException; other read errors propagate unchanged.
        /// </summary>
        public string ReadLine()
        {
            string ret = "";
            if (ReadLine(ref ret))
            { 
                return ret;
            }
            else
            {
                // Thrown without a message; ReadLine(ref) already returned false for the timeout.
                throw new TimeoutException();
            }
        }
        /// <summary>
        /// Sends a line to the serial port, retrieves a reply
        /// </summary>
        /// <param name="line">Line to send</param>
        /// <returns>Line of the response or null if failure</returns>
        public string SendLineGetLine(string line)
        {
            lock (_Lock)
            {
                string reply = null;
                try
                {
                    // SerialPort.WriteLine appends NewLine ("\r") and ReadLine strips it from the
                    // reply.
                    _Port.WriteLine(line);
                    reply = _Port.ReadLine();
                    return reply;
                }
                catch
                {
                    TimeOutIncrement(line);
                    return null;
                }
                finally
                {
                    _Port_Print(this, new PrintEventArgs(line, reply));
                }

            }

        }

        /// <summary>
        /// Sends a line to the serial port and attempts to convert the reply into type T
        /// </summary>
        /// <typeparam name="T">Type to convert response into</typeparam>
        /// <param name="line">Line to send</param>
        /// <param name="result">The string response converted to the type T</param>
        /// <returns>Success of the operation</returns>
        public bool SendLineGet<T>(string line, ref T result) where T : IConvertible
        {
            lock (_Lock)
            {
                string reply = null;
                try
                {
                    _Port.WriteLine(line);
                    reply = _Port.ReadLine();
                    var type = typeof(T);
                    if (type.Equals((typeof(Boolean))))
                    {
                        // Bool replies must be numeric: "0" is false, any other number true, text
                        // fails and returns false.
                        result = (T)Convert.ChangeType(Convert.ToUInt16(reply)!=0, typeof(T));
                    }
                    else
                    if (type.Equals((typeof(String))))
                    {
                        result = (T)Convert.ChangeType(reply, typeof(T));
                    }
                    else
                        result = (T)Convert.ChangeType(reply, typeof(T), new System.Globalization.CultureInfo("en-US"));
                    return true;
                }
                catch
                {
                    TimeOutIncrement(line);
                    return false;
                }
                finally
                {
                    _Port_Print(this, new PrintEventArgs(line, reply));
                }

            }
        }

        /// <summary>
        /// Performs a SendLineGet with type string and checks for "A" indicating success
        /// </summary>
        /// <param name="line">Line to send</param>
        /// <returns>Success of operation</returns>
        public bool SendLineGetAck(string line)
        {
            lock (_Lock)
            {
                string result = null;
                if (SendLineGet(line, ref result))
                {
                    // Only an exact "A" counts as success; a null reply converted from a failed
                    // read does not reach this.
                    return result.Equals("A");
                }
                return false;
            }
        }

        /// <summary>
        /// Sends a line to the connection
        /// </summary>
        /// <param name="line">Line to send</param>
        /// <returns>Success of operation</returns>
        public bool SendLine(string line)
        {
            lock (_Lock)
            {
                try
                {
                    _Port.WriteLine(line);
                    return true;
                }
                catch(TimeoutException)
                {
                    TimeOutIncrement(line);
                    return false;
                }
            }
        }

        /// <summary>
        /// Attempts to read one line from the serial port
        /// </summary>
        /// <param name="result">Serial port response</param>
        /// <returns>Success of the operation</returns>
        public bool ReadLine(ref string result)
        {
            lock (_Lock)
            {
                try
                {
                    result = _Port.ReadLine();

                    return true;
                }
                catch (TimeoutException)
                {
                    TimeOutIncrement(null);
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets reconnecting status
        /// </summary>
        /// <returns>True if connection is reconnecting</returns>
        public bool Reconnecting() { return _Reconnecting; }

        /// <summary>
        /// Dispose implementation
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Closes the serial port implementation
        /// </summary>
        public void Close()
        {
            _Port.Close();
        }

        /// <summary>
        /// Get the serial port connection
        /// </summary>
        /// <returns>Serial port object</returns>
        public System.IO.Ports.SerialPort GetSerialPort()
        {
            return _Port;
        }

        /// <summary>
        /// Clear the receive and send buffers
        /// </summary>
        public void ClearBuffers()
        {
            _Port.DiscardInBuffer();
            _Port.DiscardOutBuffer();
        }

        /// <summary>
        /// Clear the receive and send buffers
        /// </summary>
        public void DiscardBuffers()
        {
            ClearBuffers();
        }

       

        /// <summary>
        /// Attempt a connection sync
        /// </summary>
        private bool TrySync()
        {
            _SyncNumber++;
            ClearBuffers();
            // Sent without _Lock, so it can interleave with commands on other threads.
            _Port.WriteLine(string.Format("> SYNC{0}", _SyncNumber)); //send > SYNC1

            string result = _Port.ReadLine(); //should receive SYNC1 back

            // A reply for an older sync number does not match, since the number increases on each
            // attempt.
            return result.Equals(string.Format("SYNC{0}", _SyncNumber));
        }

        /****************************/
        /* Timeout related variables*/
        /****************************/
        public event EventHandler<TimeoutEventArgs> TimeoutStatusChanged;       // Reports the status when timeouts happen/or fixes
        private uint _TimedOut = 0;                                             // Amount of times timed out so far
        private System.Timers.Timer _TimeoutTimer = new System.Timers.Timer();  // Timer for reconnection attempts
        private int _SyncNumber = 0;                                            // Sync number

        /// <summary>
        /// Reset time out counter
        /// </summary>
        protected void TimeoutClear()
        {
            _TimedOut = 0;
        }

        /// <summary>
        /// Timeout handling is disabled for this connection
        /// </summary>
        protected void TimeOutIncrement(string sending)
        {
        }



        private object reconnectLock = new object();

        /// <summary>
        /// Timer to check for reconnection attempts
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimeoutTimer_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (reconnectLock)
            {
                _TimeoutTimer.Stop();
                if (TrySync())
                {
                    _Reconnecting = false;
                    TimeoutStatusChanged?.Invoke(this, new TimeoutEventArgs(false));
                    return;

                }
                _TimeoutTimer.Start();
            }
        }


    }

    public static class ExtensionMethods
    {
        public static string ToDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            // Null when the value has no named field, e.g. a combined flags value or an undefined
            // number.
            if (field == null) return null;
            var attributes = (System.ComponentModel.DescriptionAttribute[])field.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), true);
            return attributes != null && attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }
        public static uint ToDevCode(this Enum value)
        {
            // Throws NullReferenceException for values without a named field, unlike
            // ToDescription.
            var attributes = (App.DevModeAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(App.DevModeAttribute), true);
            return attributes != null && attributes.Length > 0 ? attributes[0].Code : 0;
        }

        /// <summary>
        /// Returns all combined flags in the enum
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static IEnumerable<Enum> GetFlags(this Enum value)
        {
            return GetFlags(value, Enum.GetValues(value.GetType()).Cast<Enum>().ToArray());
        }
        /// <summary>
        /// Returns only the unique flags of the enumn
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static IEnumerable<Enum> GetIndividualFlags(this Enum value)
        {
            return GetFlags(value, GetFlagValues(value.GetType()).ToArray());
        }
        /// <summary>
        /// Returns flags that are set on the enum
        /// </summary>
        /// <param name="value"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        private static IEnumerable<Enum> GetFlags(Enum value, Enum[] values)
        {
            // Works on the unsigned 64-bit value, so negative enum values are handled as their bit
            // pattern.
            ulong bits = Convert.ToUInt64(value);
            var results = new List<Enum>();
            // Largest values are taken first so combined members are consumed before single bits;
            // e.g. with members 1, 2 and 3, the value 3 matches member 3 alone.
            for (int i = values.Length - 1; i >= 0; i--)
            {
                ulong mask = Convert.ToUInt64(values[i]);
                // A zero member at index 0 would match every value, so it is skipped here and
                // handled after the loop.
                if (i == 0 && mask == 0L)
                    break;
                if ((bits & mask) == mask)
                {
                    results.Add(values[i]);
                    bits -= mask;
                }
            }
            // Leftover bits that no member covers make the result empty, not partial.
            if (bits != 0L)
                return Enumerable.Empty<Enum>();
            if (Convert.ToUInt64(value) != 0L)
                return results.Reverse<Enum>();
            // For a value of zero, only a leading zero member is returned.
            if (bits == Convert.ToUInt64(value) && values.Length > 0 && Convert.ToUInt64(values[0]) == 0L)
                return values.Take(1);
            return Enumerable.Empty<Enum>();
        }
        private static IEnumerable<Enum> GetFlagValues(Type enumType)
        {
            ulong flag = 0x1;
            foreach (var value in Enum.GetValues(enumType).Cast<Enum>())
            {
                ulong bits = Convert.ToUInt64(value);
                if (bits == 0L)
                    continue; // skip the zero value
                while (flag < bits) flag <<= 1;
                if (flag == bits)
                    yield return value;
            }
        }

        /// <summary>
        /// Converts a byte array to a hex string for use in sending raw data.
        /// </summary>
        /// <param name="array">Byte array to be converted to hex string</param>
        /// <returns>Hex digits as a string</returns>
        public static string ToHexString(this byte[] array)
        {
            StringBuilder hex = new StringBuilder();
            // For each char in the input
            for (int i = 0; i < array.Length; i++)
            {
                // Format the specified character as a hex digit and append it
                hex.AppendFormat("{0:X2}", array[i]);
            }
            return hex.ToString();
        }

        /// <summary>
        /// Returns the int value of a hex character
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        private static int GetHexVal(char hex)
        {
            int val = (int)hex;
            // Maps '0'-'9' to 0-9, 'A'-'F' to 10-15 and 'a'-'f' to 10-15; e.g. 'b' (98) gives
            // 98-87=11.
            if (val > 47 && val < 58) return val - 48; //Digits
            if (val > 64 && val < 71) return val - 55; //Capitalized
            if (val > 96 && val < 103) return val - 87; //Lower case

            throw new ArgumentException("char not a hex value");
        }

        /// <summary>
        /// Converts a string of hex digits into a byte array
        /// </summary>
        public static byte[] HexToByteArray(this string hex)
        {
            // Each byte needs two digits; an empty string gives an empty array and null throws.
            if (hex.Length % 2 == 1)
                throw new System.ArgumentException("Cannot have an odd number of digits");

            byte[] arr = new byte[hex.Length >> 1];

            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                // The first digit is the high nibble, e.g. "3F" gives 3*16+15=63.
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }

            return arr;
        }
    }
}
