namespace PrivoNex.Update
{
    /// <summary>
    /// Arguments for an event when updating has failed: the port and device type, plus the error.
    /// </summary>
    public class FailedEventArgs : UpdateCompleteEventArgs
    {
        /// <summary>
        /// The reason the update failed
        /// </summary>
        public UpdateError Error { get; set; }

        public FailedEventArgs(string port, UpdateDeviceType type, UpdateError error)
            : base(port, type)
        {
            Error = error;
        }
    }
}
