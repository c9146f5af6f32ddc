/*
 * Event Args for Port Logging
 */

using System;

namespace PrivoNex
{
    /// <summary>
    /// Event Args for log event
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        /// <summary>
        /// Private, so the text stored here cannot be read from outside this class.
        /// </summary>
        private string Log { get; set; }

        public LogEventArgs(string log)
        {
            Log = log;
        }
    }
}
