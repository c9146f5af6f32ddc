using System.IO.Ports;
using System.Linq;

namespace PrivoNex.Update
{
    /// <summary>
    /// Represents a port.
    /// </summary>
    public interface IUpdatePort
    {
        /// <summary>
        /// The com port's name.
        /// </summary>
        string PortName { get; }

        /// <summary>
        /// Read and write timeouts for the port.
        /// </summary>
        int ReadTimeout { get; set; }
        int WriteTimeout { get; set; }

        /// <summary>
        /// Tries to open the port.
        /// </summary>
        /// <returns>True if was opened successfully, false otherwise.</returns>
        bool TryOpen();

        /// <summary>
        /// Changes the port's baud rate for communication.
        /// </summary>
        /// <param name="newBaud">The new baud rate.</param>
        void ChangeBaudRate(int newBaud);

        /// <summary>
        /// Discards buffers of this port.
        /// </summary>
        void DiscardBuffers();

        /// <summary>
        /// Writes out line with '\n' at end.
        /// </summary>
        /// <param name="line">Line to write.</param>
        void WriteLine(string line);

        /// <summary>
        /// Read a line from the port.
        /// </summary>
        /// <returns>The value read from the port.</returns>
        string ReadLine();

        /// <summary>
        /// Closes the port.
        /// </summary>
        void Close();
    }

    public static class UpdatePortExtensions
    {
        /// <summary>
        /// Reads lines until one is not empty; a timeout throws as ReadLine does.
        /// </summary>
        public static string NotEmptyReadLine(this IUpdatePort port)
        {
            string line;
            do
            {
                line = port.ReadLine();
            }
            while (string.IsNullOrWhiteSpace(line));
            return line;
        }
    }
}
