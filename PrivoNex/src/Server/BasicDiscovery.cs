/*
 * Repeatedly broadcasts the discovery bytes from ServerOptions over UDP to the port given at
 * construction, on a background task, until Stop cancels it. Start builds the message, a
 * cancellation source and a broadcast-enabled UdpClient, then runs a send-and-wait loop. Stop
 * cancels, waits for that loop to close the client and then disposes the source.
 * GetBroadcastAddress is a separate static helper that works out a subnet's broadcast address.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace PrivoNex.Server
{
    /// <summary>
    /// Sends the same data out to everyone until you stop it.
    /// </summary>
    public class BasicDiscovery : IDiscovery
    {
        private int _Port;
        private int _Interval;
        private CancellationTokenSource _TokenSource;
        private Task _Task;

        public BasicDiscovery(int port, int interval)
        {
            _Port = port;
            _Interval = interval;
        }

        public int Port
        {
            get { return _Port; }
        }

        public int Interval
        {
            get { return _Interval; }
            set
            {
                _Interval = value;
            }
        }

        public void Start(ServerOptions options)
        {
            byte[] message = options.DiscoveryBytes();
            _TokenSource = new CancellationTokenSource();
            CancellationToken token = _TokenSource.Token;
            var client = new UdpClient() { EnableBroadcast = true };
            _Task = Task.Factory.StartNew(() =>
            {
                IPEndPoint ep = new IPEndPoint(options.GetBroadcastAddress(), _Port);
                while (!token.IsCancellationRequested)
                {
                    client.Send(message, message.Length, ep);
                    // Waiting on the token's wait handle rather than sleeping lets Stop cut the
                    // pause short, and _Interval is read on each pass, so a change to Interval
                    // applies from the next wait.
                    token.WaitHandle.WaitOne(TimeSpan.FromMilliseconds(_Interval));
                }

                client.Close();
            }, token);
        }

        public void Stop()
        {
            // Stop needs an earlier Start, which is what creates the token source.
            _TokenSource.Cancel();

            if (_Task != null)
            {
                // Waiting here makes sure the loop has closed the client before the token source
                // it watches is disposed.
                _Task.Wait();
            }

            _TokenSource.Dispose();
        }

        internal static string GetBroadcastAddress(string ipAddress, string subnetMask)
        {
            IPAddress ip = IPAddress.Parse(ipAddress);
            IPAddress mask = IPAddress.Parse(subnetMask);

            byte[] ipAdressBytes = ip.GetAddressBytes();
            byte[] subnetMaskBytes = mask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

            byte[] broadcastAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
            }
            return new System.Net.IPAddress(broadcastAddress).ToString();
        }
    }
}
