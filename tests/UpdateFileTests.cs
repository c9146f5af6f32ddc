/*
 * Tests hex image loading and the update error table. Data and Text build Intel HEX record lines
 * and a CRLF-joined ASCII stream, which the other update tests also use. The HexFile checks
 * validate a whole file and read type and version from its name, while the HexFile2 checks cover
 * address records and the joining of records.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PrivoNex.Update;
using Xunit;

namespace Pulse.Tests
{
    public class UpdateFileTests
    {
        public const string End = ":00000001FF";

        public static string Data(uint address, params byte[] code) => new HexLine2(address, code).GetDataLine();

        public static Stream Text(params string[] lines) => new MemoryStream(Encoding.ASCII.GetBytes(string.Join("\r\n", lines) + "\r\n"));

        [Fact]
        public void HexFile_LoadsImageWithTypeAndVersionFromName()
        {
            var file = new HexFile();
            string[] lines = { Data(0x0000, 1, 2, 3, 4), Data(0x0004, 5, 6), End };

            // The name RotationII_2_14.hex yields type RotationII and version 2.14.
            Assert.True(file.Load("RotationII_2_14.hex", Text(lines), true));

            Assert.True(file.Loaded);
            Assert.Equal("RotationII", file.TypeName);
            Assert.Equal(2.14, file.Version);
            Assert.Equal(lines, file.GetCode());
        }

        [Fact]
        public void HexFile_RefusesBadChecksumMissingEndAndNoData()
        {
            string good = Data(0x0000, 1, 2, 3, 4);
            // The last two hex digits are the record checksum, so replacing them with 00 breaks
            // it.
            string badChecksum = good.Substring(0, good.Length - 2) + "00";
            var cases = new[]
            {
                new[] { badChecksum, End },
                new[] { good },
                new[] { End },
            };

            foreach (string[] lines in cases)
            {
                var file = new HexFile();
                Assert.False(file.Load("Shutter_1_25.hex", Text(lines), true));
                Assert.False(file.Loaded);
                Assert.False(string.IsNullOrEmpty(file.Error));
            }
        }

        [Fact]
        public void HexFile2_AppliesExtendedAddressAndJoinsContiguousRecords()
        {
            // The first record is an extended linear address setting the upper 16 bits to 0x0001,
            // so data at 0x0000 ends up at 0x00010000.
            var file = new HexFile2(Text(
                ":020000040001F9",
                Data(0x0000, 1, 2),
                Data(0x0002, 3, 4),
                Data(0x0010, 5),
                End), 200);

            // Records at 0x0000 and 0x0002 are contiguous and join into one four-byte line; the
            // one at 0x0010 leaves a gap and starts a second.
            Assert.Equal(2, file.Lines.Count);
            Assert.Equal(0x00010000u, file.Lines[0].Address);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, file.Lines[0].Code);
            Assert.Equal(0x00010010u, file.Lines[1].Address);

            var segmented = new HexLine2(Data(0x0010, 5));
            // An extended segment address of 0x1000 adds 0x1000 × 16 = 0x10000, moving 0x0010 to
            // 0x00010010.
            Assert.True(segmented.Combine(new HexLine2(":020000021000EC")));
            Assert.Equal(0x00010010u, segmented.Address);
        }

        [Fact]
        public void UpdateError_CarriesItsMembersNumberAndText()
        {
            var error = new UpdateError(ErrorCode.ResponceNotValid, "Line:x");

            Assert.Equal(2008, error.Code);
            Assert.Equal("Link Responce Not Valid", error.Message);
            Assert.Equal(UpdateDeviceType.Link, error.Device);
            Assert.Equal("Line:x", error.Extra);
            Assert.Equal(1003, new UpdateError(ErrorCode.STConnection).Code);
        }
    }
}
