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
        /// The text logged
        /// </summary>
        public string Log { get; set; }

        public LogEventArgs(string log)
        {
            Log = log;
        }
    }
}
