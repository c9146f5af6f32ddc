/*
 * Builds a short multi-line text block describing the operating system, bitness, runtime version,
 * processor count and current cultures, for the start of the log.
 */
using System;
using System.Globalization;
using System.Text;

namespace PrivoNex.Util
{
    /// <summary>
    /// A few lines about the machine for the start of the log.
    /// </summary>
    public static class MachineInfo
    {
        public static string Print()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Machine:");
            sb.AppendLine(string.Format("\tOS: {0}", Environment.OSVersion));
            sb.AppendLine(string.Format("\t64-bit OS: {0}, 64-bit process: {1}", Environment.Is64BitOperatingSystem, Environment.Is64BitProcess));
            sb.AppendLine(string.Format("\tRuntime: {0}", Environment.Version));
            sb.AppendLine(string.Format("\tProcessors: {0}", Environment.ProcessorCount));
            // The last line uses Append, not AppendLine, so the text has no trailing newline.
            sb.Append(string.Format("\tCulture: {0} (UI {1})", CultureInfo.CurrentCulture.Name, CultureInfo.CurrentUICulture.Name));
            return sb.ToString();
        }
    }
}
