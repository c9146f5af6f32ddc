using System;
using System.Globalization;
using System.Linq;
using PrivoNex.Util;

namespace PrivoNex.Update
{
    /// <summary>
    /// Settings of a device read over its update port before programming and written back after.
    /// The port is not serialised, so a subclass saves to and loads from XML with XmlSerializer.
    /// </summary>
    public abstract class Backup
    {
        protected IUpdatePort _Port;

        public Backup()
        {
        }

        public Backup(IUpdatePort port)
        {
            _Port = port;
        }

        public abstract void BackupSettings();

        public abstract void RestoreSettings();

        protected string SendLineGetLine(string command)
        {
            _Port.WriteLine(command);
            return _Port.ReadLine();
        }

        /// <summary>
        /// Null when the reply is an error such as "E" or "E,1", or does not parse as T.
        /// </summary>
        protected T? SendLineGetNullable<T>(string command) where T : struct
        {
            string reply = SendLineGetLine(command);
            try
            {
                return TypeConvert.FromStringTo<T>(reply);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                return null;
            }
        }

        /// <summary>
        /// Whitespace-separated values, e.g. "1.5 -2"; null when any of them does not parse.
        /// </summary>
        protected T[] SendLineGetList<T>(string command)
        {
            string reply = SendLineGetLine(command);
            try
            {
                return reply.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(TypeConvert.FromStringTo<T>).ToArray();
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                return null;
            }
        }

        /// <summary>
        /// The reply as text, or null when it is one of the rejected replies.
        /// </summary>
        protected string SendLineGetLineNot(string command, string[] rejectedReplies)
        {
            string reply = SendLineGetLine(command);
            return rejectedReplies.Contains(reply) ? null : reply;
        }

        /// <summary>
        /// Writes "COMMAND&lt;tab&gt;value" as Dome does; a null value sends nothing. True when the
        /// device acknowledges with "A".
        /// </summary>
        protected bool Restore<T>(string command, T? value) where T : struct
        {
            if (value == null)
                return false;
            return SendLineGetAck(string.Format("{0}\t{1}", command, Format(value.Value)));
        }

        protected bool Restore(string command, string value)
        {
            if (value == null)
                return false;
            return SendLineGetAck(string.Format("{0}\t{1}", command, value));
        }

        /// <summary>
        /// Writes the values as Dome writes the mount offset, e.g. "MOFFSET 1.5  -2".
        /// </summary>
        protected bool Restore<T>(string command, T[] values)
        {
            if (values == null)
                return false;
            return SendLineGetAck(string.Format("{0} {1}", command, string.Join("  ", values.Select(v => Format(v)))));
        }

        private bool SendLineGetAck(string line)
        {
            return SendLineGetLine(line).Equals("A");
        }

        private static string Format(object value)
        {
            // Booleans go as 1 or 0 and numbers with a dot, whatever the machine culture.
            if (value is bool b)
                return b ? "1" : "0";
            return Convert.ToString(value, new CultureInfo("en-US"));
        }
    }
}
