using System;
using System.Linq;

namespace PrivoNex.Update
{
    /// <summary>
    /// Runs one update at a time and reports the outcome only through the three events.
    /// </summary>
    public interface IUpdateHardware
    {
        /// <summary>
        /// Raised with the failure details; Error holds the same failure.
        /// </summary>
        event EventHandler<FailedEventArgs> Failed;
        event EventHandler<UpdateCompleteEventArgs> Complete;
        /// <summary>
        /// Raised as Progress advances during the update.
        /// </summary>
        event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        /// <summary>
        /// Begins update.
        /// </summary>
        /// <param name="port">Device to write to.</param>
        /// <param name="file">File to read HEX from.</param>
        /// <param name="settings">Update settings.</param>
        /// <param name="backup">Backup config to load from. Can only be applied to PPL update.</param>
        /// <exception cref="UpdateException">Throws if already updating, port is closed, or file isn't loaded.</exception>
        /// <returns>True. End result is given later and asynchronously via events.</returns>
        bool StartUpdate(IUpdatePort port, IUpdateFile file, ProgramSettings settings, Backup backup = null);

        /// <summary>
        /// The current progress.
        /// </summary>
        double Progress { get; }

        /// <summary>
        /// If this is set to true and StartUpdate is called, it will fail immediately.
        /// </summary>
        bool ForceFail { get; set; }

        /// <summary>
        /// Possible error with programming.
        /// </summary>
        UpdateError Error { get; }
    }
}
