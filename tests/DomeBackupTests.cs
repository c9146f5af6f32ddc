/*
 * Checks a DomeBackup round trip against a fake update port. BackupSettings reads each setting
 * through Reply, the backup survives XmlSerializer, and RestoreSettings, run under a German
 * culture, sends only the values that were read, written with dots.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Pulsar;
using Xunit;

namespace Pulse.Tests
{
    public class DomeBackupTests
    {
        /// <summary>
        /// Settings missing here get "E". DESC's reply starts with "E", and the assertions expect
        /// it to leave Description null.
        /// </summary>
        private static readonly Dictionary<string, string> Settings = new Dictionary<string, string>
        {
            ["HOME"] = "90.5",
            ["MOFFSET"] = "1.5 -2",
            ["BBOND"] = "1",
            ["DESC"] = "E,1",
            ["BMAC"] = "00:11:22:33:44:55",
            ["STIMEOUT"] = "30",
        };

        [Fact]
        public void Backup_ReadsSavesAndRestoresSettings()
        {
            // Reads answer from the settings, or "E"; writes, which carry a value, are acknowledged.
            var port = new FakeUpdatePort { Reply = line => line.Contains('\t') || line.StartsWith("MOFFSET ") ? "A" : Settings.TryGetValue(line, out string v) ? v : "E" };
            var backup = new DomeBackup(port);
            backup.BackupSettings();

            // Longitude gets "E" and stays null. The space-separated MOFFSET reply becomes two
            // numbers, and BBOND "1" becomes true.
            Assert.Equal(90.5, backup.HomeAngle);
            Assert.Null(backup.Longitude);
            Assert.Equal(new[] { 1.5, -2 }, backup.MountOffset);
            Assert.True(backup.BluetoothBond);
            Assert.Null(backup.Description);
            Assert.Equal("00:11:22:33:44:55", backup.BluetoothMAC);

            var serializer = new XmlSerializer(typeof(DomeBackup));
            var xml = new StringWriter();
            serializer.Serialize(xml, backup);
            var loaded = (DomeBackup)serializer.Deserialize(new StringReader(xml.ToString()));

            Assert.Equal(backup.MountOffset, loaded.MountOffset);
            Assert.Equal(backup.BluetoothMAC, loaded.BluetoothMAC);
            Assert.Null(loaded.Longitude);

            port.Sent.Clear();
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a decimal comma, so expecting "90.5" and "1.5" shows that restore formats
            // without the thread's culture. The finally block resets the culture even if restore
            // throws.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                backup.RestoreSettings();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            // The null Longitude and Description are not sent. MOFFSET is followed by a space
            // rather than a tab, and its two values are separated by two spaces.
            Assert.Equal(new[] { "HOME\t90.5", "MOFFSET 1.5  -2", "BMAC\t00:11:22:33:44:55", "BBOND\t1", "STIMEOUT\t30" }, port.Sent);
        }
    }
}
