using System.Net.Sockets;
using System.Text;

namespace PrivoNex.Server.Client
{
    /// <summary>
    /// A TCP connection to a command server; lines end with "\r", as on the serial protocol.
    /// </summary>
    public class CommandClient
    {
        private TcpClient _Client;
        private NetworkStream _Stream;
        private object _Lock = new object();

        public CommandClient(string address, int port)
        {
            _Client = new TcpClient(address, port);
            _Stream = _Client.GetStream();
        }

        /// <summary>
        /// Sends one line and returns the reply line without its "\r".
        /// </summary>
        public string SendLineGetLine(string line)
        {
            lock (_Lock)
            {
                byte[] data = Encoding.ASCII.GetBytes(line + "\r");
                _Stream.Write(data, 0, data.Length);

                StringBuilder reply = new StringBuilder();
                int b;
                while ((b = _Stream.ReadByte()) != -1 && b != '\r')
                    reply.Append((char)b);
                return reply.ToString();
            }
        }
    }
}
