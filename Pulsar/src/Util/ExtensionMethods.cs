using System;

namespace Pulsar.Util
{
    /// <summary>
    /// Functions that extend other classes in the namespace
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Converts a 2 length double array to XY struct.
        /// </summary>
        /// <param name="array">double array to convert</param>
        /// <returns>XY struct conversion of the double array</returns>
        public static XY ToXY(this double[] array)
        {
            // Any other length throws, even when extra elements follow the two values.
            if (array.Length != 2)
            {
                throw new ArgumentException("array length must be length 2");
            }

            return new XY
            {
                X = array[0],
                Y = array[1]
            };
        }

    }

}
