/*
 * Provides degree and radian conversion plus conversion between byte arrays and hex text.
 * HexToByteArray decodes each two-character pair through GetHexVal.
 */
using System;
using System.Text;

namespace PrivoNex.Util
{
    public static class ExtentionMethods
    {
        public static double ToRadians(this double value) 
        {
		    return (Math.PI / 180) * value;
        }

        public static double ToDegrees(this double value)
        {
            return (180.0 / Math.PI) * value;
        }

        public static string ToHexString(this byte[] array)
        {
            StringBuilder hex = new(array.Length * 2);
            for (int i = 0; i < array.Length; i++) 
            {
                // X2 writes two uppercase digits, so 10 becomes "0A".
                hex.AppendFormat("{0:X2}", array[i]);
            }
            return hex.ToString();
        }

        public static byte[] HexToByteArray(this string hex)
        {
            if (hex.Length % 2 == 1)
                throw new ArgumentException("Cannot have an odd number of digits");

            byte[] arr = new byte[hex.Length >> 1];

            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                // The even-index character is the high nibble, so "3F" gives (3 << 4) + 15 = 63.
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + GetHexVal(hex[(i << 1) + 1]));
            }
            return arr;
        }

        private static int GetHexVal(char hex)
        {
            int val = (int)hex;
            // This maps '0'-'9' to 0-9, 'A'-'F' (65-70) to 10-15 by subtracting 55, and 'a'-'f'
            // (97-102) by subtracting 87. Any other character throws.
            return val >= 48 && val < 58 ? val - 48 : val < 71 && val > 64 ? val - 55 : val < 103 && val > 96 ? val - 87 : throw new ArgumentException("char not a hex value");
        }
    }
}
