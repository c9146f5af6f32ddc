/*
 * Checks shared helpers with fixed inputs: angle wrapping and degree-minute-second conversion,
 * turning a two-value array into an XY point, splitting flag enums, hex string conversion, and the
 * board-info command with its trailing check value.
 */
using System;
using System.Globalization;
using System.Linq;
using PrivoNex;
using Pulsar;
using Pulsar.Util;
using Xunit;

namespace Pulse.Tests
{
    public class HelperTests
    {
        [Fact]
        public void Angles_AreScaledAndConverted()
        {
            // Whole turns are added or removed: -90 + 360 = 270, and 725 - 720 = 5.
            Assert.Equal(270, Functions.ScaleAngle_0_360(-90));
            Assert.Equal(5, Functions.ScaleAngle_0_360(725));
            Assert.Equal(330, Functions.Mod(-30, 360));
            Assert.Equal(10.5, Functions.DMStoDD(10, 30, 0));
            // The sign sits on the degrees alone, and a negative degree value makes the minutes
            // count away from zero.
            Assert.Equal(new double[] { -10, 30, 0 }, Functions.DDtoDMS(-10.5));
            Assert.Equal(-10.5, Functions.DMStoDD(-10, 30, 0));
            // Here the degrees are zero and cannot hold the sign, so only the round trip is
            // checked.
            double[] dms = Functions.DDtoDMS(-0.5);
            Assert.Equal(-0.5, Functions.DMStoDD(dms[0], dms[1], dms[2]));
        }

        [Fact]
        public void ToXY_NeedsExactlyTwoValues()
        {
            XY xy = new double[] { 1.5, -2 }.ToXY();
            Assert.Equal(1.5, xy.X);
            Assert.Equal(-2, xy.Y);
            Assert.Throws<ArgumentException>(() => new double[] { 1, 2, 3 }.ToXY());
        }

        [Fact]
        public void Flags_SplitIntoTheirMembers()
        {
            Assert.Equal(new Enum[] { DomeError.ShutterLimits, DomeError.ShutterLowBattery }, (DomeError.ShutterLimits | DomeError.ShutterLowBattery).GetFlags());
            Assert.Equal(new Enum[] { DomeError.None }, DomeError.None.GetFlags());
            Assert.Empty(((DomeError)0x10).GetFlags());
            Assert.Equal("ShutterLimits", DomeError.ShutterLimits.ToDescription());
            Assert.Equal(0u, DomeError.ShutterLimits.ToDevCode());
        }

        [Fact]
        public void HexStrings_RoundTrip()
        {
            Assert.Equal("0A1F", new byte[] { 0x0A, 0x1F }.ToHexString());
            Assert.Equal(new byte[] { 0x0A, 0x1F }, "0a1F".HexToByteArray());
            Assert.Throws<ArgumentException>(() => "ABC".HexToByteArray());
            Assert.Equal(new byte[] { 0x3F }, PrivoNex.Util.ExtentionMethods.HexToByteArray("3f"));
        }

        [Fact]
        public void BoardInfo_CommandEndsWithItsCheck()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The culture is switched so the test shows the date field uses slashes whatever the
            // culture; the finally block restores it.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            string[] parts;
            try
            {
                parts = PrivoNex.Util.BoardInfo.GenerateCommand("B2", "S100").Split(' ');
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal(new[] { "BRDINF", "B2", "S100" }, parts.Take(3));
            Assert.Matches(@"^\d{1,2}/\d{1,2}/\d{4}$", parts[3]);
            // The check is the three first characters summed and cut to a byte: a date starting
            // with 1 gives 66 + 83 + 49 = 198.
            Assert.Equal(((byte)('B' + 'S' + parts[3][0])).ToString(), parts[4]);
        }
    }
}
