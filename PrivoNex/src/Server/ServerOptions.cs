using System.Net;
using System.Text;

namespace PrivoNex.Server
{
    /// <summary>
    /// What a server announces, its name and command port, and the network it announces on.
    /// </summary>
    public class ServerOptions
    {
        public string Name { get; set; }
        public int Port { get; set; }
        public string Address { get; set; }
        public string SubnetMask { get; set; }

        /// <summary>
        /// The address with every host bit set.
        /// </summary>
        public IPAddress GetBroadcastAddress()
        {
            return IPAddress.Parse(BasicDiscovery.GetBroadcastAddress(Address, SubnetMask));
        }

        /// <summary>
        /// The announcement: name and port joined by the command separator, e.g. "Dome~5000".
        /// </summary>
        public byte[] DiscoveryBytes()
        {
            return Encoding.ASCII.GetBytes(Name + Command.SERPERATOR + Port);
        }
    }
}
