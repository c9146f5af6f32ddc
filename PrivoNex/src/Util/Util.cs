namespace PrivoNex.Util
{
    public static class Util
    {
        /// <summary>
        /// True when FTDI's D2XX driver DLL can be loaded.
        /// </summary>
        public static bool IsFTDIDriverInstalled()
        {
            return D2XXPort.FTDIPresent();
        }
    }
}
