using System;
using System.Windows;

namespace PrivoNex.Util
{
    public static class UIHelper
    {
        /// <summary>
        /// Left and top that centre a window of the given size on the primary screen.
        /// </summary>
        public static Tuple<double, double> PrimaryScreenCenterWindow(double width, double height)
        {
            double left = (SystemParameters.PrimaryScreenWidth - width) / 2;
            double top = (SystemParameters.PrimaryScreenHeight - height) / 2;
            return new Tuple<double, double>(left, top);
        }
    }
}
