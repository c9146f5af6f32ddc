using System;
using System.Globalization;

namespace PrivoNex.Util
{
    public static class TypeConvert
    {
        /// <summary>
        /// Reads a reply as the protocol writes values: numbers in en-US, booleans from numbers
        /// (0 false, any other true) and strings as they are.
        /// </summary>
        public static T FromStringTo<T>(string value)
        {
            if (typeof(T) == typeof(string))
                return (T)(object)value;
            if (typeof(T) == typeof(bool))
                return (T)(object)(Convert.ToUInt16(value, new CultureInfo("en-US")) != 0);
            return (T)Convert.ChangeType(value, typeof(T), new CultureInfo("en-US"));
        }
    }
}
