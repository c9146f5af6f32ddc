/*
 * Turns an exception into a framed text report for the log, with a header holding the executing
 * assembly's version and then each exception's type, message and frames. PrintException drives the
 * recursion into the inner exception and, for an aggregate, into every exception it wraps, while
 * PrintFrames renders one level.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace PrivoNex.App
{
    public static class ExceptionPrinter
    {
        public static string Print(this Exception ex)
        {
            StringBuilder sb = new StringBuilder();

            Assembly assembly = Assembly.GetExecutingAssembly();
            Version ver = assembly.GetName().Version;

            sb.AppendLine("");
            sb.AppendLine("~----Exception----~");
            sb.AppendLine("Version: " + ver.ToString());
            sb.AppendLine(PrintException(ex));
            sb.AppendLine("*-----------------*");

            return sb.ToString();
        }

        /// <summary>
        /// Formats a metadata token as lowercase hex with a 0x prefix, so 100663297 gives
        /// 0x6000001.
        /// </summary>
        static string GetILHexLookup(int metadataToken)
        {
            return "0x" + metadataToken.ToString("X").ToLower();
        }

        static string PrintFrames(Exception ex)
        {
            try
            {
                StackTrace currentStackTrace = new StackTrace(ex, true);
                StackFrame[] frames = currentStackTrace.GetFrames();
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(ex.GetType().ToString());
                sb.AppendLine(ex.Message);

                if (frames == null)
                    return sb.ToString();

                for (int i = 0; i < frames.Length; i++)
                {
                    StackFrame frame = frames[i];

                    // When the first frame has a source line number, line information is
                    // available, so the runtime's own ToString with files and lines is returned
                    // instead of the IL listing.
                    if (frame.GetFileLineNumber() != 0 && i == 0)
                    {
                        return ex.ToString();
                    }

                    // Each row lists the IL offset, hex metadata token, method name, module,
                    // reflected type's full name and signature, which together locate the
                    // instruction without source files.
                    sb.Append(string.Format("{0}\t, {1}, {2}\t, {3}\t, {4}\t,{5}  \r\n", frame.GetILOffset(), GetILHexLookup(frame.GetMethod().MetadataToken), frame.GetMethod().Name, frame.GetMethod().Module,
                        frame.GetMethod().ReflectedType.FullName, frame.GetMethod().ToString()));
                }
                return sb.ToString();
            }
            catch (Exception error)
            {
                // Any failure while walking frames comes back as text, so the report is still
                // written.
                return "Error in creating ILExceptionData: " + error.ToString();
            }
        }

        static string PrintException(Exception ex)
        {
            if (ex == null)
                return "";

            StringBuilder sb = new StringBuilder();

            sb.AppendLine(PrintFrames(ex));

            if (ex.InnerException != null)
            {
                sb.AppendLine("~------Inner------~");
                sb.AppendLine(PrintException(ex.InnerException));
                sb.AppendLine("<----------------->");
            }

            // An AggregateException's InnerException is the first of its InnerExceptions, so that
            // exception is printed both in the Inner block and in the first Inners block.
            if (ex is AggregateException)
            {
                foreach (Exception inner in ((AggregateException)ex).InnerExceptions)
                {
                    sb.AppendLine("~------Inners------~");
                    sb.AppendLine(PrintException(inner));
                    sb.AppendLine("<----------------->");
                }
            }

            return sb.ToString();
        }
    }
}
