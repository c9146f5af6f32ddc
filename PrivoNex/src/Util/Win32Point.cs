using System.Runtime.InteropServices;

namespace PrivoNex.Util
{
    /// <summary>
    /// Sequential layout keeps X then Y as two ints, matching the native POINT structure.
    /// </summary>
    [
        StructLayout(LayoutKind.Sequential)
    ]
    public struct Win32Point
    {
        /// <summary>Specifies the x-coordinate of the point.</summary>
        public int X;
        /// <summary>Specifies the y-coordinate of the point.</summary>
        public int Y;
    }
}
