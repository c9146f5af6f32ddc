/*
 * Formats an exception, its inner exceptions and the members of any AggregateException into one
 * text block headed with the executing assembly's version. Print adds the outer markers,
 * PrintException recurses through the exception tree, and PrintFrames renders each exception
 * either as its standard ToString text, when line numbers are available, or as a per-frame table
 * of IL offsets and metadata tokens.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace Pulsar
{
    public static class ExceptionPrinter
    {
        public static string Print(Exception ex)
        {
            var sb = new StringBuilder();
            System.Version version = Assembly.GetExecutingAssembly().GetName().Version;
            sb.AppendLine("");
            sb.AppendLine("~----Exception----~");
            sb.AppendLine("Version: " + version.ToString());
            sb.AppendLine(PrintException(ex));
            sb.AppendLine("*-----------------*");
            return sb.ToString();
        }

        private static String GetILHexLookup(int metadataToken)
        {
            // For example, a token of 0x0600000A gives "0x600000a": no leading zeros and lowercase
            // letters.
            return "0x" + metadataToken.ToString("X").ToLower();
        }

        private static String PrintFrames(Exception ex)
        {
            try
            {
                // Passing true asks for file and line information, which frames carry only when
                // symbol files are present.
                var frames = new StackTrace(ex, true).GetFrames();
                var sb = new StringBuilder();
                sb.AppendLine(ex.GetType().ToString());
                sb.AppendLine(ex.Message);
                if (frames == null)
                    return sb.ToString();
                for (int i = 0; i < frames.Length; i++)
                {
                    StackFrame sf = frames[i];
                    // Only the first frame is tested: if it has a line number, ex.ToString()
                    // already carries file and line details, so the table is skipped; if it lacks
                    // one, every frame goes into the table, even when later frames have line
                    // numbers.
                    if (sf.GetFileLineNumber() != 0 && i == 0)
                    {
                        // Only use the first frame because it should be the place we are interested in.
                        return ex.ToString();
                    }
                    sb.Append(
                        string.Format(
                            "{0}\t, {1}, {2}\t, {3}\t, {4}\t,{5}  \r\n",
                            sf.GetILOffset(),
                            GetILHexLookup(sf.GetMethod().MetadataToken),
                            sf.GetMethod().Name,
                            sf.GetMethod().Module,
                            sf.GetMethod().ReflectedType.FullName,
                            sf.GetMethod().ToString()));
                }
                return sb.ToString();
            }
            catch (Exception error)
            {
                // Any failure while reading frames, such as a null from GetMethod or
                // ReflectedType, becomes the returned text instead of escaping from Print.
                return "Error in creating ILExceptionData: " + error.ToString();
            }
        }

        private static string PrintException(Exception ex)
        {
            // A null exception, as when Print is given null, yields an empty body between the
            // markers.
            if (ex == null) return "";
            var sb = new StringBuilder();
            sb.AppendLine(PrintFrames(ex));
            if (ex.InnerException != null)
            {
                sb.AppendLine("~------Inner------~");
                sb.AppendLine(PrintException(ex.InnerException));
                sb.AppendLine("<----------------->");
            }
            // Each member of InnerExceptions is printed with its own markers, after the single
            // InnerException section above.
            if (ex is AggregateException)
            {
                foreach (Exception e in ((AggregateException)ex).InnerExceptions)
                {
                    sb.AppendLine("~------Inners------~");
                    sb.AppendLine(PrintException(e));
                    sb.AppendLine("<----------------->");
                }
            }

            return sb.ToString();
        }
    }

}
