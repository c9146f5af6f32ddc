/*
 * Pairs a UdpClient with an IPEndPoint so that both can be passed as one object, and the empty
 * constructor leaves both null.
 */
using System.Net;
using System.Net.Sockets;

namespace PrivoNex.Server.Client
{
    public class UDPState
    {
        public IPEndPoint EndPoint { get; set; }
        public UdpClient Client { get; set; }

        public UDPState()
        {

        }

        public UDPState(UdpClient client, IPEndPoint ep)
        {
            Client = client;
            EndPoint = ep;
        }
    }
}
