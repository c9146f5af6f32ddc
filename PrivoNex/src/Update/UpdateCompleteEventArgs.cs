using System;

namespace PrivoNex.Update
{
    /// <summary>
    /// Arguments for an event when updating is complete
    /// </summary>
    public class UpdateCompleteEventArgs : EventArgs
    {
        /// <summary>
        /// The port used to program
        /// </summary>
        public string Port { get; set; }

        /// <summary>
        /// The type of device that was updated
        /// </summary>
        public UpdateDeviceType Type { get; set; }

        /// <summary>
        /// Empty constructor
        /// </summary>
        public UpdateCompleteEventArgs()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="p">The port</param>
        /// <param name="t">The type</param>
        public UpdateCompleteEventArgs(string p, UpdateDeviceType t)
        {
            // Port and Type are settable, so the empty constructor can be followed by setting
            // them.
            Port = p;
            Type = t;
        }
    }
}
