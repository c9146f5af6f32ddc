/*
 * Writes timestamped lines through Trace into a log file in a given directory, deletes old logs,
 * and copies the current log out when an exception is recorded. InitLogManager must be called
 * first, because it sets the directory and the listener. If the file cannot be opened, the user is
 * told through a native message box.
 */
using PrivoNex.Util;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace PrivoNex.App
{
    public static class LogManager
    {
        private static String _LogDirectory;
        private static String _CurrentPath;
        private static int _KeepForDays;
        private static TextWriterTraceListener _LogListener;

        [DllImport("user32.dll")]
        static extern int MessageBox(int hWnd, String text, String caption, uint type);

        public static void InitLogManager(string logDirectory, int keepForDays = 7)
        {
            _LogDirectory = logDirectory;
            _KeepForDays = keepForDays;

            StartNewLog();
        }

        public static String LogDirectory
        {
            get { return _LogDirectory; }
        }

        public static String CurrentPath
        {
            get { return _CurrentPath; }
        }

        public static int KeepForDays
        {
            get { return _KeepForDays; }
            set { _KeepForDays = value; }
        }

        public static void DeleteOldLogs()
        {
            string[] files = Directory.GetFiles(_LogDirectory);

            foreach (string file in files)
            {
                try
                {
                    FileInfo info = new FileInfo(file);
                    // Age is taken from the creation time, so with seven days a file created eight
                    // days ago is deleted.
                    if (info.CreationTime < DateTime.Now.AddDays(-_KeepForDays))
                        info.Delete();
                }
                catch { }//some files might not have permission to be deleted
            }
        }

        public static void WriteLine(string text)
        {
            try
            {
                // The line goes to every registered Trace listener, not only the file, and an
                // IOException from a listener does not reach the caller.
                Trace.WriteLine(string.Format("{0} \t\t {1}", DateTime.Now, text));
            }
            catch (IOException) { }
        }

        public static void WriteLine(string format, params object[] args)
        {
            WriteLine(string.Format(format, args));
        }

        /// <summary>
        /// Closes the listener first so the log is no longer written to, then copies it to the
        /// exceptions folder under a name built from the exception type and the log hash. With no
        /// log started there is nothing to copy.
        /// </summary>
        public static void MakeCurrentException(String exceptionDirectory, Exception e)
        {
            if (_LogListener == null)
                return;
            _LogListener.Close();

            string exceptionName = "EXP-" + e.GetType().Name + "-" + LogHash(_CurrentPath) + ".txt";
            string destination = Path.Combine(exceptionDirectory, exceptionName);

            File.Copy(_CurrentPath, destination, true);
        }

        private static void StartNewLog()
        {
            try
            {
                // The file is named from the start time down to hundredths of a second, with the
                // d, MM and yy parts giving the day, month and two-digit year, joined by spaced
                // hyphens.
                _CurrentPath = Path.Combine(_LogDirectory, string.Format("{0:d - MM - yy - HH - mm - ss - ff}.txt", DateTime.Now));

                // Shared read and write access lets other readers open the file while the listener
                // holds it.
                Stream stream = new FileStream(_CurrentPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                _LogListener = new TextWriterTraceListener(stream);

                Trace.Listeners.Add(_LogListener);
                // AutoFlush writes out each line at once, so the file is complete up to the last
                // line written.
                Trace.AutoFlush = true;
            }
            catch (Exception e)
            {
                PreLogError(e);
            }
        }

        /// <summary>
        /// Reads the file as ASCII, hashes its UTF-16 bytes with SHA-256 and joins the 32 byte
        /// values as unpadded decimals, which gives a string of 32 to 96 digits.
        /// </summary>
        public static string LogHash(string path)
        {
            string input = File.ReadAllText(path, Encoding.ASCII);

            UnicodeEncoding encoding = new UnicodeEncoding();
            SHA256 sha256 = SHA256.Create();

            byte[] hash = sha256.ComputeHash(encoding.GetBytes(input));

            StringBuilder digits = new StringBuilder();
            foreach (byte b in hash) digits.AppendFormat("{0}", b);

            return digits.ToString();
        }

        private static void PreLogError(Exception e)
        {
            // The flag 0x00040000 makes the box topmost. A return of 1 is the OK button, and only
            // then is the exception text put on the clipboard.
            int pressed = MessageBox(0, "Program was unable to start logs. Cause will be copied to the clipboard", "Unable to start", 0x00040000);
            if (pressed == 1)
            {
                Clipboard.SetText(e.ToString());
            }
        }
    }
}
