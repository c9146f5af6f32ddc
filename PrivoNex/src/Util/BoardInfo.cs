namespace PrivoNex.Util
{
    public class BoardInfo
    {
        public static string GenerateCommand(string hwrev, string serial)
        {
            // Format d/M/yyyy, with slashes whatever the machine's culture, has no leading zeros, so
            // the date's first character is the day's first digit.
            var date = System.DateTime.Now.ToString("d/M/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            // Checksum is the low byte of the sum of the first characters of hwrev, serial and
            // date; empty strings throw.
            byte check = (byte)((byte)hwrev[0] + (byte)serial[0] + (byte)date[0]);
            return $"BRDINF {hwrev} {serial} {date} {check}";
        }
        public static string GenerateHeaterCommandExistingType(string hwrev, string serial)
        {
            var date = System.DateTime.Now.ToString("d/M/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            byte check = (byte)((byte)hwrev[0] + (byte)serial[0] + (byte)date[0]);
            // Same as GenerateCommand with an extra R field before the checksum.
            return $"BRDINF {hwrev} {serial} {date} R {check}";
        }
    }
}
