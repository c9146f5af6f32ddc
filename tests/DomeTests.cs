/*
 * Exercises the dome layer with xUnit. The tests cover DemoDome's simulated movement, shutter,
 * sidereal rotation and settings; Dome's polling against FakeConnection, which answers each line
 * through Reply and counts lines starting with "V"; DomeManager's index bounds; a firmware
 * resource; and LocalDomeSearch completion. Background work is observed with WaitFor, which
 * rechecks a condition every 50 ms for up to 15 s. WaitForPolls waits for a number of further "V"
 * requests before the next assertions.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Threading;
using PrivoNex;
using PrivoNex.App;
using PrivoNex.Update;
using PrivoNex.Util;
using Pulsar;
using Xunit;

namespace Pulse.Tests
{
    public class DomeTests
    {
        /// <summary>
        /// A controller that answers each line through Reply and counts the volatile requests.
        /// </summary>
        private class FakeConnection : IConnection
        {
            public Func<string, string> Reply { get; set; }
            /// <summary>
            /// Incremented with Interlocked because polls arrive from the dome's own activity while
            /// the test thread reads the count.
            /// </summary>
            public int Polls;
            public string PortName => "FAKE2";
            /// <summary>
            /// These events accept and drop handlers, so the dome can subscribe but never gets a
            /// timeout or print from this fake.
            /// </summary>
            public event EventHandler<TimeoutEventArgs> TimeoutStatusChanged { add { } remove { } }
            public event EventHandler<PrintEventArgs> Print { add { } remove { } }

            public string SendLineGetLine(string line)
            {
                if (line.StartsWith("V"))
                    Interlocked.Increment(ref Polls);
                return Reply(line);
            }

            public bool SendLineGet<T>(string line, ref T result) where T : IConvertible
            {
                // A FormatException from the conversion gives false and leaves result as it was
                // passed in; any other exception propagates.
                try
                {
                    result = TypeConvert.FromStringTo<T>(SendLineGetLine(line));
                    return true;
                }
                catch (FormatException)
                {
                    return false;
                }
            }

            public bool SendLineGetAck(string line) => SendLineGetLine(line) == "A";
            /// <summary>
            /// A null reply counts as a failed send.
            /// </summary>
            public bool SendLine(string line) => SendLineGetLine(line) != null;
            /// <summary>
            /// The fake has no unsolicited lines, so ReadLine always reports nothing.
            /// </summary>
            public bool ReadLine(ref string result) => false;
            public void ClearBuffers() { }
            public void Dispose() { }

            public void WaitForPolls(int count)
            {
                // The target counts from the current total. With 7 polls so far, WaitForPolls(3)
                // waits until Polls reaches 10.
                int target = Polls + count;
                Assert.True(WaitFor(() => Polls >= target));
            }
        }

        /// <summary>
        /// Gives false on timeout instead of throwing, so each caller wraps it in Assert.True.
        /// </summary>
        private static bool WaitFor(Func<bool> condition, int seconds = 15)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        [Fact]
        public void DemoDome_MovesAndOpensLikeAController()
        {
            var dome = new DemoDome();
            Assert.Equal(0, dome.Angle);
            Assert.Equal(ShutterState.Closed, dome.ShutterStatus);

            dome.Open();
            dome.GoToAngle(300);
            Assert.True(WaitFor(() => dome.Status == DomeState.Goto && dome.TargetAngle == 300));
            Assert.Equal(Direction.Anticlockwise, dome.Direction);
            // Arrival is checked as a whole: the angle is exactly 300, the status is Idle, and
            // TargetAngle is -1, meaning no target.
            Assert.True(WaitFor(() => dome.Angle == 300 && dome.Status == DomeState.Idle && dome.TargetAngle == -1));
            Assert.Equal(Direction.Idle, dome.Direction);

            dome.RotateLeft();
            // The angle moving off 300 proves RotateLeft really turns the dome, not just that it
            // reports Force_Left.
            Assert.True(WaitFor(() => dome.Status == DomeState.Force_Left && dome.Direction == Direction.Clockwise && dome.Angle != 300));
            dome.RotateStop();
            Assert.True(WaitFor(() => dome.Status == DomeState.Idle));
            // The angle is sampled after the stop and compared 500 ms later, so any drift after
            // Idle fails the test.
            double stopped = dome.Angle;
            Thread.Sleep(500);
            Assert.Equal(stopped, dome.Angle);

            // The shutter was opened at the start, and it must reach Open by now, after which
            // CanClose is true.
            Assert.True(WaitFor(() => dome.ShutterStatus == ShutterState.Open));
            Assert.True(dome.CanClose);
            dome.Dispose();
        }

        [Fact]
        public void DemoDome_TurnsAtSiderealRateCalibratesParksAndHomes()
        {
            var dome = new DemoDome();
            // Set so that FindHome's target can be compared with a known HomeAngle below.
            dome.HomeAngle = 90;

            dome.RotateAtSpeed(2.5);
            Assert.True(WaitFor(() => dome.Status == DomeState.Sidereal && dome.Sidereal == 2.5));
            Assert.Equal("Rotating at 2.5x sidereal", dome.StatusString);
            dome.Calibrate();
            Assert.True(WaitFor(() => dome.Status == DomeState.Calibrating));
            dome.Park();
            // Park is expected to show as a Goto toward ParkAngle rather than as a state of its
            // own.
            Assert.True(WaitFor(() => dome.Status == DomeState.Goto && dome.TargetAngle == dome.ParkAngle));
            dome.FindHome();
            Assert.True(WaitFor(() => dome.Status == DomeState.Homing && dome.TargetAngle == dome.HomeAngle));
            dome.Stop();
            Assert.True(WaitFor(() => dome.Status == DomeState.Idle && dome.TargetAngle == -1));
            dome.Dispose();
        }

        [Fact]
        public void DemoDome_KeepsAndRestoresSettings()
        {
            var dome = new DemoDome();
            var sent = new ConcurrentQueue<string>();
            // Print reports each line sent over the demo connection, and the lines are collected
            // in a thread-safe queue.
            dome.GetConnection().Print += (s, e) => sent.Enqueue(e.Sent);
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The writes happen under de-DE, but the sent lines must carry "45.5" and "1.5" with
            // dots, and MOFFSET must use a space and then two spaces between its values.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                dome.HomeAngle = 45.5;
                dome.MountOffset = new XY { X = 1.5, Y = -2 };
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Contains("HOME\t45.5", sent);
            Assert.Contains("MOFFSET 1.5  -2", sent);
            dome.RelayAutoOpen = true;
            // The values written above must still be returned after UpdateDisplayChangableValues.
            dome.UpdateDisplayChangableValues();
            Assert.Equal(45.5, dome.HomeAngle);
            Assert.Equal(-2, dome.MountOffset.Y);
            PrintEventArgs printed = null;
            dome.GetConnection().Print += (s, e) => { if (e.Received == "E") printed = e; };
            // An unknown command gets "E", and the Print handler sees both the sent line and that
            // reply.
            Assert.Equal("E", dome.GetConnection().SendLineGetLine("WARP 9"));
            Assert.Equal("WARP 9", printed.Sent);
            Assert.Equal(0u, dome.GetButtonState());

            // The assertions after this call expect HomeAngle and MountOffset back at 0, while
            // RelayAutoOpen keeps the true set above.
            dome.RestoreToInstall();

            Assert.Equal(0, dome.HomeAngle);
            Assert.Equal(0, dome.MountOffset.Y);
            Assert.True(dome.RelayAutoOpen);
            dome.Dispose();
        }

        [Fact]
        public void Dome_IgnoresShortRepliesAndRefusedWritesAndLogsOnlyChangedReadings()
        {
            // A 14-field reading. The test relies on the first field, an angle of 10.0, and the
            // eighth, where 12000 gives a ShutterVoltage of 12.0.
            string reading = "10.0 0 1 -1 0 1 800 12000 0 5 20000 7 0 0";
            var connection = new FakeConnection
            {
                Reply = line => line.StartsWith("V") ? reading : line == "HOME" ? "90" : line.StartsWith("HOME\t") ? "E" : "0",
            };
            var dome = new Dome(connection);
            string log = Path.GetTempFileName();
            dome.BatteryLogPath = log;
            try
            {
                connection.WaitForPolls(3);
                Assert.Equal(10.0, dome.Angle);
                Assert.Equal(12.0, dome.ShutterVoltage);
                // The first reading adds one battery sample but no log line. A line is logged only
                // once the reading changes, as the next step checks.
                Assert.Single(dome.BatteryData);
                Assert.Empty(File.ReadAllLines(log));

                reading = "10.0 0 1 -1 0 1 800 12100 0 5 20000 7 0 0";
                connection.WaitForPolls(3);
                Assert.Equal(2, dome.BatteryData.Count);
                Assert.Single(File.ReadAllLines(log));

                bool dropped = false;
                dome.PropertyChanged += (s, e) => dropped |= e.PropertyName == "Connected" && !dome.Connected;
                // A log path under a directory that doesn't exist. The sample must still be kept,
                // and the dome must not drop its connection over the failed write.
                dome.BatteryLogPath = Path.Combine(log + ".missing", "battery.csv");
                reading = "10.0 0 1 -1 0 1 800 12200 0 5 20000 7 0 0";
                connection.WaitForPolls(3);
                Assert.Equal(3, dome.BatteryData.Count);
                Assert.False(dropped);

                // A three-field reply is ignored: the dome stays connected and the angle stays at
                // 10.0 instead of 20.0.
                reading = "20.0 0 1";
                connection.WaitForPolls(2);
                Assert.True(dome.Connected);
                Assert.Equal(10.0, dome.Angle);

                // The fake refuses HOME writes, so HomeAngle keeps the 90 read from the
                // controller.
                dome.HomeAngle = 45;
                Assert.Equal(90, dome.HomeAngle);
            }
            finally
            {
                dome.Dispose();
                File.Delete(log);
            }
        }

        [Fact]
        public void DomeManager_GetOutOfRangeGivesNullAndNoDomeIsOutdated()
        {
            // -1 and Count lie just outside the valid indexes, and each gives null rather than
            // throwing.
            Assert.Null(DomeManager.Get(-1));
            Assert.Null(DomeManager.Get(DomeManager.Count));
            Assert.True(DomeManager.CheckDomeVersions(1.0f));
        }

        [Fact]
        public void PlaceholderFirmware_DoesNotLoad()
        {
            var resources = new ResourceManager("Pulsar.Properties.Resources", typeof(Dome).Assembly);
            // The RotationII_2_14 resource holds only an Intel HEX end-of-file record, and a
            // ResourceHexFile by the other name loads as null.
            Assert.Equal(":00000001FF\r\n", System.Text.Encoding.ASCII.GetString((byte[])resources.GetObject("RotationII_2_14")));
            Assert.Null(new ResourceHexFile("RotationL5LoadLoad_1_00", 1.00f).LoadHex(resources));
        }

        [Fact]
        public void LocalDomeSearch_WithNothingToUpdateCompletesOnce()
        {
            var search = new LocalDomeSearch();
            int completed = 0;
            double progress = 0;
            search.ProgressChanged += (s, e) => progress = e.Progress;
            search.Complete += (s, e) => Interlocked.Increment(ref completed);

            // A new GUID each run keeps runs from sharing paths, and the whole base directory is
            // deleted at the end.
            var paths = new PathsManager("PulseTests", Guid.NewGuid().ToString("N"));
            search.StartUpdate(paths);

            Assert.True(WaitFor(() => completed == 1));
            // After the first Complete, the test waits another 200 ms to catch a second one. The
            // count must stay at 1, and progress must end at 1.
            Thread.Sleep(200);
            Assert.Equal(1, completed);
            Assert.Equal(1, progress);
            Assert.Empty(search.Errors);
            Assert.False(search.UpdatesRequired);
            Directory.Delete(paths.BaseDirectory, true);
        }
    }
}
