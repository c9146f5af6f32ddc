using System;

/// <summary>
/// Arguments used for informing subscribers when a loader has power cycled
/// </summary>
namespace PrivoNex.Update
{
    /// <summary>
    /// Carries the port of the loader that has power cycled.
    /// </summary>
    public class PowerCycledEventArgs : EventArgs
    {
        /// <summary>
        /// Backing field for <see cref="Port"/>
        /// </summary>
        private string _Port;

        /// <summary>
        /// Creates an empty instance of the <see cref="PowerCycledEventArgs"/> class
        /// </summary>
        public PowerCycledEventArgs()
        {

        }

        /// <summary>
        /// Creates an instance of the <see cref="PowerCycledEventArgs"/> class
        /// </summary>
        /// <param name="port">The port of the loader</param>
        public PowerCycledEventArgs(string port)
        {
            // Port may be left null by the empty constructor, so handlers should not assume a
            // value.
            Port = port;
        }

        /// <summary>
        /// The port of the loader
        /// </summary>
        public string Port { get => _Port; set => _Port = value; }
    }
}
