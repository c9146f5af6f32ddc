/*
 * Runs the BlueNrg updater against the fake port with a small two-record image in loader mode. It
 * checks the lines sent, the progress, the completion and failure events, and the checks that stop
 * an update before anything is sent.
 */
using System.Collections.Generic;
using System.Linq;
using PrivoNex.Update;
using Pulsar;
using Xunit;
using static Pulse.Tests.UpdateFileTests;

namespace Pulse.Tests
{
    public class UpdateBlueNrgTests
    {
        private static HexFile Image()
        {
            var file = new HexFile();
            file.Load("RotationL5LoadLoad_1_00.hex", Text(Data(0x0000, 1, 2, 3, 4), Data(0x0004, 5, 6), End), true);
            return file;
        }

        private static ProgramSettings Loader()
        {
            // Standard settings with Loader set; every update test here uses this profile.
            ProgramSettings settings = ProgramSettings.Standard();
            settings.Loader = true;
            return settings;
        }

        [Fact]
        public void Update_SendsEveryLineAndCompletes()
        {
            // The loader answers the erase and each data record with "0" and the end record not at all.
            var port = new FakeUpdatePort { Reply = line => line == End.Replace(':', ';') ? null : "0" };
            IUpdateHardware update = new UpdateBlueNrg();
            var progress = new List<double>();
            UpdateCompleteEventArgs complete = null;
            update.ProgressChanged += (s, e) => progress.Add(e.Progress);
            update.Complete += (s, e) => complete = e;

            Assert.True(update.StartUpdate(port, Image(), Loader()));

            Assert.Equal("FAKE1", complete.Port);
            // The expected traffic is the >U command, then every code line with its leading colon
            // replaced by a semicolon.
            Assert.Equal(">U", port.Sent[0]);
            Assert.Equal(Image().GetCode().Select(l => l.Replace(':', ';')), port.Sent.Skip(1));
            // Progress is expected to finish at 1, the whole image.
            Assert.Equal(1, progress.Last());
            Assert.Null(update.Error);
        }

        [Fact]
        public void Update_ReportsARefusedLineWithItsPort()
        {
            // >U is accepted, but every data line is refused with E,4.
            var port = new FakeUpdatePort { Reply = line => line == ">U" ? "0" : "E,4" };
            var update = new UpdateBlueNrg();
            FailedEventArgs failed = null;
            update.Failed += (s, e) => failed = e;

            Assert.False(update.StartUpdate(port, Image(), Loader()));

            Assert.Equal("FAKE1", failed.Port);
            // The refusal is reported as an invalid response, with the reply kept in the error's
            // Extra text.
            Assert.Equal(ErrorCode.ResponceNotValid, failed.Error.Error);
            Assert.Contains("E,4", failed.Error.Extra);
            // Whatever was sent before the failure still used the semicolon form.
            Assert.All(port.Sent.Skip(1), line => Assert.StartsWith(";", line));
        }

        [Fact]
        public void StandardProfile_AcceptsAnyConfirmReply()
        {
            Assert.True(ProgramSettings.Standard().ConfirmResponceValid("VER\t1.52"));
        }

        [Fact]
        public void Update_ForceFailAndUnloadedFileFailBeforeSending()
        {
            var port = new FakeUpdatePort();
            var update = new UpdateBlueNrg { ForceFail = true };
            Assert.False(update.StartUpdate(port, Image(), Loader()));
            Assert.Equal(ErrorCode.ForceFail, update.Error.Error);

            update.ForceFail = false;
            var blank = new HexFile();
            // A file holding only the end record has no data, so the updater reports that it could
            // not load the file.
            blank.Load("RotationII_2_14.hex", Text(End), true);
            Assert.False(update.StartUpdate(port, blank, Loader()));
            Assert.Equal(ErrorCode.UnableToLoadFile, update.Error.Error);
            // Neither failing start wrote anything to the port.
            Assert.Empty(port.Sent);
        }
    }
}
