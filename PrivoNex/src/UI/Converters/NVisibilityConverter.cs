/*
 * Turns a bool binding value into the opposite visibility: true collapses the element and false
 * shows it. ConvertBack is not supported, so this converter only works in one-way bindings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PrivoNex.UI.Converters
{
    public class NVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if value is null or not a bool, so the bound source must
            // give a real bool.
            bool val = (bool)value;
            return val == true ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any two-way binding that pushes a Visibility back to its source ends up here and
            // throws.
            throw new NotImplementedException();
        }

        #endregion
    }
}
