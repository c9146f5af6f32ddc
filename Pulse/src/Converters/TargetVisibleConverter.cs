using System;
using System.Globalization;
using System.Windows.Data;

namespace Pulse.Converters
{
    /// <summary>
    /// True while the dome reports a target: its target angle is -1 when it has none.
    /// </summary>
    public class TargetVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double angle && angle >= 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
