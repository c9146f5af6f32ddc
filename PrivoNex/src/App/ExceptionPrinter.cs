using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace PrivoNex.App
{
    /// <summary>
    /// Builds crash text for the log: version, type, message and frames, followed by inner
    /// exceptions.
    /// </summary>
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
        /// Converts a metadata token to lowercase hex, e.g. 100663297 becomes "0x6000001".
        /// </summary>
        static string GetILHexLookup(int intILOffsetDec)
        {
            string exceptionHexResult = "0x" + intILOffsetDec.ToString("X").ToLower();

            return exceptionHexResult;
        }

        /// <summary>
        /// Frame list of offset, token, method, module and declaring type; any failure while
        /// building it is returned as text, so printing a crash never throws.
        /// </summary>
        static string CreateXmlLog(Exception ex)
        {
            try
            {
                StackTrace currentStackTrace = new StackTrace(ex, true);
                StackFrame[] eStack_trace_frames = currentStackTrace.GetFrames();
                StringBuilder xmlExceptionData = new StringBuilder();
                xmlExceptionData.AppendLine(ex.GetType().ToString());
                xmlExceptionData.AppendLine(ex.Message);

                // A trace with no frames yields only the type and message.
                if (eStack_trace_frames == null)
                    return xmlExceptionData.ToString();

                int[] ilExceptionData = new int[eStack_trace_frames.Length];

                for (int cnrData = 0; cnrData < ilExceptionData.Length; cnrData++)
                {
                    StackFrame ex_frames = eStack_trace_frames[cnrData];

                    // When the top frame has a line number, symbols are present and the
                    // framework's own ToString already gives file and line, so it is returned
                    // instead.
                    if (ex_frames.GetFileLineNumber() != 0 && cnrData == 0)
                    {
                        return ex.ToString();
                    }

                    xmlExceptionData.Append(string.Format("{0}\t, {1}, {2}\t, {3}\t, {4}\t,{5}  \r\n", ex_frames.GetILOffset(), GetILHexLookup(ex_frames.GetMethod().MetadataToken), ex_frames.GetMethod().Name, ex_frames.GetMethod().Module,
                        ex_frames.GetMethod().ReflectedType.FullName, ex_frames.GetMethod().ToString()));
                }
                return xmlExceptionData.ToString();
            }
            catch (Exception error_ae)
            {
                return "Error in creating ILExceptionData: " + error_ae.ToString();
            }
        }

        /// <summary>
        /// Recurses into InnerException and, for aggregates, into every inner exception; a null
        /// exception prints as an empty string.
        /// </summary>
        static string PrintException(Exception ex)
        {
            if (ex == null)
                return "";

            StringBuilder sb = new StringBuilder();

            sb.AppendLine(CreateXmlLog(ex));

            if (ex.InnerException != null)
            {
                sb.AppendLine("~------Inner------~");
                sb.AppendLine(PrintException(ex.InnerException));
                sb.AppendLine("<----------------->");
            }

            // An aggregate's first inner exception is also its InnerException, so it appears in
            // both sections.
            if (ex is AggregateException)
            {
                foreach (Exception exx in ((AggregateException)ex).InnerExceptions)
                {
                    sb.AppendLine("~------Inners------~");
                    sb.AppendLine(PrintException(exx));
                    sb.AppendLine("<----------------->");
                }
            }

            return sb.ToString();
        }
    }
}
