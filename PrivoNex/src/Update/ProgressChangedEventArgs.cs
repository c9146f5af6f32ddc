using System;

namespace PrivoNex.Update
{
    /// <summary>
    /// Arguments to indicate progress changes in updating
    /// </summary>
    public class ProgressChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Backing field for <see cref="Progress"/>
        /// </summary>
        private double _Progress;

        /// <summary>
        /// Creates an instance of the <see cref="ProgressChangedEventArgs"/>
        /// </summary>
        /// <param name="prog">The progress</param>
        public ProgressChangedEventArgs(double prog)
        {
            // Expected between 0 and 1; the value is stored as given without clamping.
            _Progress = prog;
        }

        /// <summary>
        /// The progress, ranging 0 to 1
        /// </summary>
        public double Progress { get => _Progress; }
    }
}
