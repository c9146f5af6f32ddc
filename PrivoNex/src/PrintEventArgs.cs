using System;

namespace PrivoNex
{
    /// <summary>
    /// EventArgs class for port printing
    /// </summary>
    public class PrintEventArgs : EventArgs
    {
        public DateTime DateTime { get; set; }
        /// <summary>
        /// What was sent
        /// </summary>
        public string Sent { get; set; }
        /// <summary>
        /// What was received
        /// </summary>
        public string Received { get; set; }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sent"></param>
        /// <param name="received"></param>
        public PrintEventArgs(string sent, string received)
        {
            // Stamped at construction in local time, not when a handler receives the event.
            DateTime = DateTime.Now;
            Sent = sent;
            Received = received;
        }

        public override string ToString()
        {
            if (Sent != null && Received != null)
            {
                return string.Format("{0}\t{1}", Sent, Received);
            }
            else if (Sent == null && Received != null)
            {
                // Two tabs align a received-only entry under the received column.
                return string.Format("\t\t{0}", Received);
            }
            else if (Sent != null && Received == null)
            {
                return string.Format("{0}\t", Sent);
            }
            // Falls back to the type name when both parts are null.
            return base.ToString();
        }
    }
}
