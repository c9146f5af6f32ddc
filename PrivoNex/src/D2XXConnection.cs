/*
 * IConnection for FTDI
 */
using System;

namespace PrivoNex
{
    /// <summary>
    /// IConnection interface for FTDI
    /// </summary>
    public class D2XXConnection : IDisposable, IConnection
    {
        /// <summary>
        /// Wrapped port; the constructor requires it to be open already and subscribes to its Print
        /// event so port traffic is re-raised from this connection.
        /// </summary>
        private D2XXPort _Port;                              // FTDI port
        private object _Lock;                                // Thread lock
        private bool _Reconnecting;                          // Reconnect in progress
        /// <summary>
        /// A sixth consecutive failure, not the fifth, starts reconnection, because the check is
        /// strictly greater than this value.
        /// </summary>
        private const int TIMEOUT_THRES = 5;                 // Number of timeouts in a row before reconnection starts
        public event EventHandler<PrintEventArgs> Print;
        /// <summary>
        /// Port name
        /// </summary>
        public string PortName { get { return _Port.PortName; } }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="port"></param>
        public D2XXConnection(D2XXPort port)
        {
          
            _Port = port;
            if (!_Port.IsOpen) throw new ArgumentException("Port is not open");
            _Port.Print += _Port_Print;
            _Lock = new object();
            _Reconnecting = false;
            // Latency is forced to the minimum the port accepts; the getter queries the device
            // each time, so this read also refreshes the cached value.
            if (_Port.Latency != 2) _Port.Latency = 2;
            // Reconnection attempts run once per second on a thread-pool thread, not on the
            // caller's thread.
            _TimeoutTimer.Interval = 1000;
            _TimeoutTimer.Stop();
            _TimeoutTimer.Elapsed += TimeoutTimer_Tick;
        }

        private void _Port_Print(object sender, PrintEventArgs e)
        {
            Print?.Invoke(sender, e);
        }

        /// <summary>
        /// Description of the port
        /// </summary>
        /// <returns></returns>
        public string Description()
        {
            return _Port.Description;
        }

        /// <summary>
        /// Set the baud rate
        /// </summary>
        /// <param name="baud"></param>
        /// <returns></returns>
        public bool Baud(int baud)
        {
            lock (_Lock)
            {
                _Port.BaudRate = baud;
                return true;
            }
        }

        /// <summary>
        /// Send and line and get a response
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public string SendLineGetLine(string line)
        {
            lock (_Lock)
            {
                try
                {
                    // Any exception, including a failed conversion or a closed port, is counted as
                    // a timeout here, and callers only see null.
                    return _Port.WriteReadLine(line);
                }
                catch
                {
                    TimeOutIncrement(line);
                    return null;
                }

            }

        }

        /// <summary>
        /// Send and line and get a response, result is converted into type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="line"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool SendLineGet<T>(string line, ref T result) where T : IConvertible
        {
            lock (_Lock)
            {
                try
                {

                    // Conversion errors from the reply are also caught below and counted as
                    // timeouts, so a bad reply can trigger reconnection.
                    result = _Port.SendLineGet<T>(line);
                    return true;
                }
                catch
                {
                    TimeOutIncrement(line);
                    return false;
                }

            }
        }

        /// <summary>
        /// Send a line and get an "A" in response
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public bool SendLineGetAck(string line)
        {
            // Re-entering the same lock from SendLineGet is allowed because C# monitors are
            // reentrant on the same thread.
            lock (_Lock)
            {
                string result = null;
                if (SendLineGet(line, ref result))
                {
                    // Only an exact, case-sensitive "A" counts as acknowledgement; the newline has
                    // already been stripped by the read.
                    return result.Equals("A");
                }
                return false;
            }
        }

        /// <summary>
        /// Sends a line, no response expected
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public bool SendLine(string line)
        {
            lock (_Lock)
            {
                try
                {
                    _Port.WriteLine(line);
                    return true;
                }
                catch (TimeoutException)
                {
                    TimeOutIncrement(line);
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads a line with no command
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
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
        /// Returns true if the connection is being reconnected
        /// </summary>
        /// <returns></returns>
        public bool Reconnecting() { return _Reconnecting; }

        /// <summary>
        /// Dispose Object
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Closes the connection
        /// </summary>
        public void Close()
        {
            _TimeoutTimer.Stop();
            _Port.Print -= _Port_Print;
            _Port.Close();
        }

        /// <summary>
        /// Returns the D2XX port
        /// </summary>
        /// <returns></returns>
        public D2XXPort GetD2XXPort()
        {
            return _Port;
        }

        /// <summary>
        /// Clear receive and send buffers
        /// </summary>
        public void ClearBuffers()
        {
            _Port.ClearBuffers();
        }

        /// <summary>
        /// Attempt a connection sync
        /// </summary>
        private bool TrySync()
        {
            // Each attempt uses a new number so a late reply to an earlier SYNC cannot be mistaken
            // for this one, e.g. sending "> SYNC3" accepts only "SYNC3".
            _SyncNumber++;
            // Taken under _Lock so a sync cannot interleave with commands issued on other threads;
            // a sync that times out counts as a failed attempt.
            lock (_Lock)
            {
                try
                {
                    // Stale bytes are purged first so the reply read next belongs to this sync request.
                    _Port.DiscardBuffers();
                    string resp = _Port.WriteReadLine(string.Format("> SYNC{0}", _SyncNumber)); //send > SYNC1, should receive SYNC1 back

                    return resp.Equals(string.Format("SYNC{0}", _SyncNumber));
                }
                catch (TimeoutException)
                {
                    return false;
                }
            }
        }


        /****************************/
        /* Timeout related variables*/
        /****************************/
        public event EventHandler<TimeoutEventArgs> TimeoutStatusChanged;       // Reports the status when timeouts happen/or fixes
        /// <summary>
        /// Counts failures since the last clear; TimeoutClear is the only reset and runs once a
        /// reconnection succeeds, so the count does not fall back to zero after a successful command.
        /// </summary>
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
        /// Increment Timing out, shows on GUI as timing out or invalid connection
        /// </summary>
        protected void TimeOutIncrement(string sending)
        {
                System.Diagnostics.Debug.WriteLine("TII");
                try{
                // While reconnecting, further failures are not counted, so the timer is started
                // only once per outage.
                if (!_Reconnecting)
                {
                    _TimedOut++;
                    if (_TimedOut > TIMEOUT_THRES)
                    {
                        _Reconnecting = true;
                        // Subscribers get true when reconnection starts and false from the timer
                        // tick once a sync succeeds.
                        TimeoutStatusChanged?.Invoke(this, new TimeoutEventArgs(true));
                        _TimeoutTimer.Start();
                    }
                }
            }
            catch (System.ObjectDisposedException) { 

                }
        }

        /// <summary>
        /// Serialises timer ticks so two elapsed events cannot run TrySync at the same time.
        /// </summary>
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
                // The timer is stopped while a sync is in progress and restarted only on failure,
                // so attempts never overlap and stop once one succeeds.
                _TimeoutTimer.Stop();
                if (TrySync())
                {
                    TimeoutClear();
                    _Reconnecting = false;
                    TimeoutStatusChanged?.Invoke(this, new TimeoutEventArgs(false));
                    return;

                }
                _TimeoutTimer.Start();
            }
        }


    }

    /// <summary>
    /// Timeout event args
    /// </summary>
    public class TimeoutEventArgs : EventArgs
    {
        public bool Reconnecting { get; set; }

        public TimeoutEventArgs(bool recon)
        {
            Reconnecting = recon;
        }
    }
}
