/*
 * Holds a dome's configuration as XML-serializable properties. BackupSettings fills each property
 * by sending a command through helpers inherited from Backup, and RestoreSettings hands each
 * stored value back with the same command. XmlSerializer uses the parameterless constructor to
 * rebuild an instance from a saved file, so a restore can use a backup made earlier, while the
 * port constructor is for talking to a device. Each setting appears in three places: property,
 * backup line and restore line, and the command strings must agree between the two methods.
 */
using PrivoNex.Update;
using System.Xml.Serialization;

namespace Pulsar
{
    public class DomeBackup : Backup
    {
        /// <summary>
        /// Each XmlElement name is the tag written to and read from the saved file, so changing a
        /// tag leaves that value null when older backups are read; renaming the property alone does
        /// not change the file format.
        /// </summary>
        [XmlElement("HomeAngle")]
        public double? HomeAngle { get; set; }

        [XmlElement("Longitude")]
        public double? Longitude { get; set; }

        [XmlElement("Latitude")]
        public double? Latitude { get; set; }

        [XmlElement("TelescopeOffset")]
        public double? TelescopeOffset { get; set; }

        /// <summary>
        /// With XmlElement on an array, each entry is written as its own MountOffset element, with
        /// no wrapping element around them.
        /// </summary>
        [XmlElement("MountOffset")]
        public double[] MountOffset { get; set; }

        [XmlElement("EncWheelDiameter")]
        public double? EncWheelDiameter { get; set; }

        [XmlElement("IHomeAngle")]
        public double? IHomeAngle { get; set; }

        [XmlElement("ILongitude")]
        public double? ILongitude { get; set; }

        [XmlElement("ILatitude")]
        public double? ILatitude { get; set; }

        [XmlElement("ITelescopeOffset")]
        public double? ITelescopeOffset { get; set; }

        [XmlElement("IMountOffset")]
        public double[] IMountOffset { get; set; }

        [XmlElement("IEncWheelDiameter")]
        public double? IEncWheelDiameter { get; set; }

        [XmlElement("Desctiption")]
        public string Description { get; set; }
         
        [XmlElement("BluetoothMAC")]
        public string BluetoothMAC { get; set; }

        [XmlElement("EncoderCountsPerRev")]
        public double? EncoderCountsPerRev { get; set; }

        [XmlElement("EncoderCountsBlade")]
        public double? EncoderCountsBlade { get; set; }

        [XmlElement("ParkAngle")]
        public double? ParkAngle { get; set; }

        [XmlElement("Brightness")]
        public byte? Brightness { get; set; }

        [XmlElement("BluetoothBond")]
        public bool? BluetoothBond { get; set; }

        [XmlElement("BacklightTimeout")]
        public int? BacklightTimeout { get; set; }

        [XmlElement("ContrastAdjust")]
        public ushort? Contrast { get; set; }

        [XmlElement("ShutterTimeout")]
        public byte? ShutterTimeout { get; set; }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create the instance when
        /// reading a backup file.
        /// </summary>
        public DomeBackup() : base() { }

        public DomeBackup(IUpdatePort port) : base(port) { }

        public override void BackupSettings()
        {
            // Each command string here must match the one RestoreSettings uses for the same
            // property, and the type argument matches the property's type, as byte for Brightness
            // and bool for BluetoothBond.
            HomeAngle = SendLineGetNullable<double>("HOME");
            Longitude = SendLineGetNullable<double>("LONGITUDE");
            Latitude = SendLineGetNullable<double>("LATITUDE");
            TelescopeOffset = SendLineGetNullable<double>("TOFFSET");
            MountOffset = SendLineGetList<double>("MOFFSET");
            EncWheelDiameter = SendLineGetNullable<double>("ENCWHEEL");
            // Commands ending in " I" fill the I-prefixed properties, pairing one-to-one with the
            // six commands above.
            IHomeAngle = SendLineGetNullable<double>("HOME I");
            ILongitude = SendLineGetNullable<double>("LONGITUDE I");
            ILatitude = SendLineGetNullable<double>("LATITUDE I");
            ITelescopeOffset = SendLineGetNullable<double>("TOFFSET I");
            IMountOffset = SendLineGetList<double>("MOFFSET I");
            IEncWheelDiameter = SendLineGetNullable<double>("ENCWHEEL I");
            // The two text settings go through SendLineGetLineNot, passing "E" and "E,1" as its
            // second argument, rather than the nullable reads used for the numeric settings.
            Description = SendLineGetLineNot("DESC", new string[] { "E", "E,1" });
            BluetoothMAC = SendLineGetLineNot("BMAC", new string[] { "E", "E,1" });
            EncoderCountsPerRev = SendLineGetNullable<double>("ENCREV");
            EncoderCountsBlade = SendLineGetNullable<double>("ENCBLADE");
            ParkAngle = SendLineGetNullable<double>("PARK");
            Brightness = SendLineGetNullable<byte>("BACKLIGHT");
            BluetoothBond = SendLineGetNullable<bool>("BBOND");
            BacklightTimeout = SendLineGetNullable<int>("BLTIMEOUT");
            Contrast = SendLineGetNullable<ushort>("CONTRAST");
            ShutterTimeout = SendLineGetNullable<byte>("STIMEOUT");
        }

        public override void RestoreSettings()
        {
            // Values are sent back in the same order and with the same commands they were read
            // with; a property that is still null, as after loading a file lacking that tag, is
            // passed to Restore unchanged.
            Restore("HOME", HomeAngle);
            Restore("LONGITUDE", Longitude);
            Restore("LATITUDE", Latitude);
            Restore("TOFFSET", TelescopeOffset);
            Restore("MOFFSET", MountOffset);
            Restore("ENCWHEEL", EncWheelDiameter);
            Restore("HOME I", IHomeAngle);
            Restore("LONGITUDE I", ILongitude);
            Restore("LATITUDE I", ILatitude);
            Restore("TOFFSET I", ITelescopeOffset);
            Restore("MOFFSET I", IMountOffset);
            Restore("ENCWHEEL I", IEncWheelDiameter);
            Restore("DESC",  Description);
            Restore("BMAC", BluetoothMAC);
            Restore("ENCREV", EncoderCountsPerRev);
            Restore("ENCBLADE", EncoderCountsBlade);
            Restore("PARK", ParkAngle);
            Restore("BACKLIGHT",  Brightness);
            Restore("BBOND",  BluetoothBond);
            Restore("BLTIMEOUT", BacklightTimeout);
            Restore("CONTRAST", Contrast);
            Restore("STIMEOUT", ShutterTimeout);
        }
    }
}
