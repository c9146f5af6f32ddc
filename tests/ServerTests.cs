/*
 * Exercises the command server helpers and the remote device client over loopback TCP. A
 * dispatcher parses each PREFIX~ID~COMMAND line, runs the matching Command helper against an
 * in-memory shutter and turns argument errors into their error codes. A background thread feeds it
 * one carriage-return line at a time. The discovery test receives one UDP announcement, then
 * checks stopping and the broadcast address calculation.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PrivoNex.Server;
using PrivoNex.Server.Client;
using Xunit;

namespace Pulse.Tests
{
    public class ServerTests
    {
        private class Shutter
        {
            public double Speed = 1.5;
            public bool Open;
            public int[] Position = { 10, -20 };
            public bool Homed;
        }

        private class RemoteShutter : RemoteDevice
        {
            public RemoteShutter(CommandClient client) : base(client, 7) { }
            public override string Prefix => "SHUTTER";
        }

        /// <summary>
        /// Answers "PREFIX~ID~COMMAND[~args]" lines with the command helpers, as a device server does.
        /// </summary>
        private static string Dispatch(Shutter shutter, string line)
        {
            var data = new CommandData(line);
            // Fields 0 and 1 hold the prefix and device id; after the offset, argument index 0 is
            // the first field past the command.
            string command = data[2];
            data.AddOffset(3);
            data.Extra = shutter;
            try
            {
                switch (command)
                {
                    case "SPEED":
                        // The setter ignores the parsed value and reads argument 0 itself with a 0
                        // to 10 range, so SPEED~11 is rejected.
                        return Command.GetSet<Shutter, double>(data, s => s.Speed, (s, v) => s.Speed = data.Get(0, 0.0, 10.0));
                    case "OPEN":
                        return Command.GetSetBool<Shutter>(data, s => s.Open, (s, v) => s.Open = v);
                    case "POS":
                        return Command.GetMulti<Shutter, int>(data, s => s.Position);
                    case "HOME":
                        return Command.Action<Shutter>(data, s => s.Homed = true);
                }
                return "E";
            }
            catch (ArgumentErrorException e)
            {
                // Argument errors are answered with their code instead of a value.
                return e.ErrorCode;
            }
        }

        private static void Serve(TcpListener listener, Shutter shutter)
        {
            using TcpClient client = listener.AcceptTcpClient();
            NetworkStream stream = client.GetStream();
            var line = new StringBuilder();
            int b;
            // One client is served until it closes the connection and ReadByte returns -1; bytes
            // are gathered until a carriage return ends a command.
            while ((b = stream.ReadByte()) != -1)
            {
                if (b != '\r')
                {
                    line.Append((char)b);
                    continue;
                }
                byte[] reply = Encoding.ASCII.GetBytes(Dispatch(shutter, line.ToString()) + "\r");
                stream.Write(reply, 0, reply.Length);
                line.Clear();
            }
        }

        [Fact]
        public void RemoteDevice_TalksToCommandServer()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for
            // the client.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var shutter = new Shutter();
            new Thread(() => Serve(listener, shutter)) { IsBackground = true }.Start();

            var device = new RemoteShutter(new CommandClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));

            Assert.Equal(1.5, device.Getter<double>("SPEED"));
            device.Setter("SPEED", 2.5);
            Assert.Equal(2.5, shutter.Speed);
            device.Setter("OPEN", true);
            Assert.True(device.Getter<bool>("OPEN"));
            Assert.Equal(new[] { 10, -20 }, device.GetMulti<int>("POS"));
            device.Method("HOME");
            Assert.True(shutter.Homed);

            // Malformed, out-of-range and unexpected arguments each come back as an error line,
            // and the speed stays at 2.5 afterwards.
            Assert.Equal("E3", device.SendLineGetLine("SPEED~1~2"));
            Assert.Equal("E4:3-1", device.SendLineGetLine("SPEED~fast"));
            Assert.Equal("E4:3-4:10", device.SendLineGetLine("SPEED~11"));
            Assert.Equal("E3", device.SendLineGetLine("HOME~now"));
            Assert.Equal(2.5, shutter.Speed);

            listener.Stop();
        }

        [Fact]
        public void BasicDiscovery_AnnouncesUntilStopped()
        {
            using var receiver = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
            receiver.Client.ReceiveTimeout = 5000;
            int port = ((IPEndPoint)receiver.Client.LocalEndPoint).Port;
            var discovery = new BasicDiscovery(port, 50);
            var options = new ServerOptions { Name = "Pulse", Port = 5025, Address = "127.0.0.1", SubnetMask = "255.0.0.0" };

            discovery.Start(options);
            IPEndPoint from = null;
            byte[] message = receiver.Receive(ref from);
            // Stop runs on a task so the wait below can bound how long it takes.
            Task stop = Task.Run(discovery.Stop);

            Assert.Equal("Pulse~5025", Encoding.ASCII.GetString(message));
            Assert.True(stop.Wait(TimeSpan.FromSeconds(5)));
            Assert.Equal(IPAddress.Parse("192.168.1.255"), new ServerOptions { Address = "192.168.1.20", SubnetMask = "255.255.255.0" }.GetBroadcastAddress());
        }
    }
}
