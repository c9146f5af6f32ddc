/*
 * Runs PrivonexConnection against a real serial line. socat links two pseudo-terminals, and a
 * thread on one end plays the device, answering each carriage-return line. The connection on the
 * other end sends commands and checks parsed values, acknowledgements and printed output. The test
 * needs socat on the machine that runs it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using PrivoNex;
using Xunit;

namespace Pulse.Tests
{
    public class SerialConnectionTests
    {
        [Fact]
        public void PrivonexConnection_AnswersOverASerialLine()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string host = Path.Combine(dir, "host"), device = Path.Combine(dir, "device");
            using Process socat = Process.Start("socat", $"pty,raw,echo=0,link={host} pty,raw,echo=0,link={device}");
            try
            {
                // Waits up to 50 × 100 ms for socat to create both links before opening them.
                for (int i = 0; i < 50 && !(File.Exists(host) && File.Exists(device)); i++)
                    Thread.Sleep(100);

                using var controller = new SerialPort(device, 115200) { NewLine = "\r", ReadTimeout = 5000 };
                controller.Open();
                // Known commands get fixed replies and anything else gets E, which the connection
                // is expected to treat as a refusal.
                var responder = new Thread(() =>
                {
                    string line;
                    while ((line = controller.ReadLine()) != "QUIT")
                        controller.WriteLine(line == "VER" ? "1.52" : line == "BBOND" ? "1" : line == "HOME\t90" ? "A" : "E");
                });
                responder.Start();

                var connection = new PrivonexConnection(host);
                var printed = new List<string>();
                connection.Print += (s, e) => printed.Add(e.ToString());
                double version = 0;
                bool bond = false;
                Assert.True(connection.SendLineGet("VER", ref version));
                Assert.Equal(1.52, version);
                Assert.True(connection.SendLineGetAck("HOME\t90"));
                Assert.False(connection.SendLineGetAck("PARK\t400"));
                Assert.True(connection.SendLineGet("BBOND", ref bond));
                Assert.True(bond);
                // A refused query returns false and leaves the target variable unchanged, so the
                // version keeps 1.52.
                Assert.False(connection.SendLineGet("LONGITUDE", ref version));
                Assert.Equal(1.52, version);

                // QUIT ends the responder loop, and the join confirms the thread finished.
                connection.SendLine("QUIT");
                Assert.True(responder.Join(5000));
                connection.Close();
                Assert.Contains("VER\t1.52", printed);
            }
            finally
            {
                socat.Kill();
                Directory.Delete(dir, true);
            }
        }
    }
}
