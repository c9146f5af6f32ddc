/*
 * Picks the display text for a shutter from two bound values, a ShutterState and a RelayState, by
 * looking up a string in the running App's resource dictionary. The switch maps each handled
 * shutter state to its own resource key, and the relay value only changes the result for Closed
 * and Closing. Conversion works in one direction only.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using Pulsar;

namespace Pulse.Converters
{
    public class ShutterStatusConverter : IMultiValueConverter
    {

        public object Convert(object[] value,
                      Type targetType,
                      object parameter, System.Globalization.CultureInfo culture)

        {
            // When there is no running App or it has no resources, an empty string is returned, so
            // the resource lookups below never dereference null.
            if (App.Instance == null) return "";
            if (App.Instance.Resources == null) return "";

            // A first value that is not a ShutterState, including null, produces empty text
            // instead of a resource string.
            if (value[0] is ShutterState)
            {
                ShutterState shutterstate = (ShutterState)value[0];
                // A missing or non-RelayState second value counts as Inactive, so the
                // relay texts are not chosen.
                RelayState relay = RelayState.Inactive;
                if (value[1] is RelayState) relay = (RelayState)value[1];
                switch (shutterstate)
                {
                    case ShutterState.Unknown:
                        return App.Instance.Resources["ShutterUnknown"].ToString();
                    case ShutterState.NotFitted:
                        return App.Instance.Resources["ShutterNone"].ToString();
                    case ShutterState.Open:
                        return App.Instance.Resources["ShutterOpen"].ToString();
                    case ShutterState.Closed:
                        // The relay variants apply only to Closed and Closing, and only when the
                        // relay is ActiveCanOpen.
                        if (relay == RelayState.ActiveCanOpen)
                            return App.Instance.Resources["ShutterClosedRelay"].ToString();
                        return App.Instance.Resources["ShutterClosed"].ToString();
                    case ShutterState.Opening:
                        return App.Instance.Resources["ShutterOpening"].ToString();
                    case ShutterState.Closing:
                        if (relay == RelayState.ActiveCanOpen)
                            return App.Instance.Resources["ShutterClosingRelay"].ToString();
                        return App.Instance.Resources["ShutterClosing"].ToString();
                }
                // Any ShutterState value without a case above, such as an unlisted member or an
                // out-of-range number, gets the ShutterError text.
                return App.Instance.Resources["ShutterError"].ToString();
            }
            return "";
        }

        public object[] ConvertBack(object value,
                            Type[] targetType,
                            object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings can use this converter; a binding that writes back gets
            // NotSupportedException.
            throw new NotSupportedException();
        }

    }
}
