/*
 * Base for devices driven over an IConnection. Update reads a value from the connection into a
 * field, while Setter stores the value in the field and then sends the command followed by that
 * value.
 */
using System;
using System.Globalization;

namespace PrivoNex.Devices
{
    public abstract class Device
    {
        protected IConnection _Connection;

        public IConnection GetConnection()
        {
            return _Connection;
        }

        protected void Update<T>(string command, ref T field) where T : IConvertible
        {
            _Connection.SendLineGet(command, ref field);
        }

        protected void Setter<T>(string command, ref T field, T value) where T : IConvertible
        {
            field = value;

            string v;

            Type type = typeof(T);
            
            // Bools are sent as 0 or 1, and doubles and floats use en-US formatting, so 2.5 is
            // sent as 2.5 even under a culture that writes 2,5.
            if (type.Equals(typeof(bool)))
                v = Convert.ToUInt16(value) == 0 ? "0" : "1";
            else if (type.Equals(typeof(double)))
                v = Convert.ToDouble(value).ToString(new CultureInfo("en-US"));
            else if (type.Equals(typeof(float)))
                v = Convert.ToSingle(value).ToString(new CultureInfo("en-US"));
            else
                v = value.ToString();

            _Connection.SendLine(string.Format("{0} {1}", command, v));
        }

    }
}
