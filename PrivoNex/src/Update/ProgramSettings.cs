using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace PrivoNex.Update
{
    /// <summary>
    /// Contains commands/settings that are specific to different device types
    /// </summary>
    [XmlRoot("Profile")]
    public class ProgramSettings
    {
        /// <summary>
        /// Serializable constructor, sets the default settings
        /// </summary>
        public ProgramSettings()
        {
            // These defaults also apply when a profile is read back through XmlSerializer, for any
            // element the file leaves out.
            Name = "Standard";

            ProgCommand = "PROG";

            StandardBaud = 115200;
            LoaderBaud = 115200;

            ConfirmCommand = "VER";

            // With both responses unset, ConfirmResponceValid accepts any reply.
            StringResponce = null;
            NumericResponce = null;

            InvalidCommand = "W8KE"; // Command defined in SCIPI documentation as returning error

            NotCommandErrors = new List<string>(new string[] { "E,1", "E" });

            Loader = false;
        }

        /// <summary>
        /// The name of the profile
        /// </summary>
        /// <remarks>Used to identify this set of settings</remarks>
        public string Name { get; set; }

        /// <summary>
        /// The program command
        /// </summary>
        /// <remarks>Used to begin program loading</remarks>
        public string ProgCommand { get; set; }

        /// <summary>
        /// The programming baud rate
        /// </summary>
        public int StandardBaud { get; set; }

        /// <summary>
        /// The baud rate used for the loaders
        /// </summary>
        public int LoaderBaud { get; set; }

        /// <summary>
        /// A command that will give an error in some ways (e.g. W8KE in SCIPI)
        /// </summary>
        public string InvalidCommand { get; set; }

        /// <summary>
        /// Error returned by devices which do not understand a command
        /// </summary>
        public List<string> NotCommandErrors { get; set; }

        /// <summary>
        /// The command used to confirm the correct port
        /// </summary>
        public string ConfirmCommand { get; set; }

        /// <summary>
        /// A responce, when given the <see cref="ConfirmCommand"/>, used to confirm correct port
        /// </summary>
        public string StringResponce { get; set; }

        /// <summary>
        /// A numeric responce, when given the <see cref="ConfirmCommand"/>, used to confirm correct port
        /// </summary>
        public double? NumericResponce { get; set; }

        /// <summary>
        /// True if baud rates are different
        /// </summary>
        public bool BaudChangeNeeded => StandardBaud != LoaderBaud;

        /// <summary>
        /// True if this describes a loader
        /// </summary>
        public bool Loader { get; set; }

        /// <summary>
        /// Checks if the <see cref="ConfirmCommand"/> gives the correct responce
        /// </summary>
        /// <param name="responce"></param>
        /// <returns></returns>
        public bool ConfirmResponceValid(string responce)
        {
            // The string response takes precedence; the numeric one is checked only when it is
            // null. A null reply here throws.
            if (StringResponce != null) return responce.Equals(StringResponce);
            else if (NumericResponce != null)
            {
                // Parsed with en-US so a decimal point is read the same whatever the machine
                // culture; a non-numeric reply throws FormatException.
                return Convert.ToDouble(responce, new CultureInfo("en-US")) == (double)NumericResponce;
            }
            // Reached only when neither expected response is set.
            return true;
        }

        /// <summary>
        /// Standard profile
        /// </summary>
        /// <returns>The default profile</returns>
        public static ProgramSettings Standard()
        {
            return new ProgramSettings();
        }

        /// <summary>
        /// Programming profile from Obvavia (useable with the <see cref="Standard"/> settings as well)
        /// </summary>
        /// <returns>Obvavia profile</returns>
        /// <remarks>Recommended default</remarks>
        public static ProgramSettings ObvaviaNew()
        {
            ProgramSettings p = new ProgramSettings();
            p.Name = "Obvavia New";
            // Differing baud rates make BaudChangeNeeded true for this profile.
            p.StandardBaud = 38400;
            p.LoaderBaud = 9600;
            return p;
        }

        /// <summary>
        /// Settings used to program the Obvavia loader
        /// </summary>
        /// <returns>Settings for the Obvavia loader</returns>
        public static ProgramSettings ObvaviaLoader()
        {
            ProgramSettings p = new ProgramSettings();
            p.Name = "Obvavia Loader";
            p.StandardBaud = 38400;
            p.LoaderBaud = 9600;
            p.Loader = true;
            return p;
        }
    }
}
