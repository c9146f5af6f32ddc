/*
 * Gives WPF bindings a bool from a dome status: true only for DomeState.Calibrating, and false for
 * any other status, for null or for a value that isn't a DomeState. Converting back always throws
 * NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Pulsar;

namespace Pulse.Converters
{
    /// <summary>
    /// True while the dome's status is Calibrating.
    /// </summary>
    public class CalibratingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DomeState state && state == DomeState.Calibrating;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
