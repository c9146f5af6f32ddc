using System.IO.Ports;

namespace PrivoNex.Update
{
    /// <summary>
    /// A serial port that an update can be driven through.
    /// </summary>
    public class UpdateSerialPort : SerialPort, IUpdatePort
    {
        public UpdateSerialPort(string portName)
            : base(portName)
        {
        }

        /// <summary>
        /// Open failures are swallowed; the result tells whether the port is open.
        /// </summary>
        public bool TryOpen()
        {
            if (!IsOpen)
            {
                try
                {
                    Open();
                }
                catch
                {
                }
            }
            return IsOpen;
        }

        /// <summary>
        /// The port is closed for the change and opened again after it.
        /// </summary>
        public void ChangeBaudRate(int newBaud)
        {
            if (IsOpen)
                Close();
            BaudRate = newBaud;
            TryOpen();
        }

        public void DiscardBuffers()
        {
            DiscardInBuffer();
            DiscardOutBuffer();
        }
    }
}
