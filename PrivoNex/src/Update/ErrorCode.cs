/*
 * Catalogues update failures as ErrorCode members whose UpdateError attribute carries a number, a
 * display text, an ErrorType category, the UpdateDeviceType it belongs to and a Recovery step.
 * ErrorType and Recovery are the two classifications those attributes draw on. The entries fall
 * into ST, PPL and Link blocks, with None as the shared no-error value tagged for Any device.
 * Within the file the category largely decides the recovery: pre-update file problems ask to fix
 * the setup, failures entering programming mode ask for a power cycle, flash failures ask to
 * reprogram and exceptions leave recovery unknown.
 */
using System;

namespace PrivoNex.Update
{
    /// <summary>
    /// The enum's own integer values count up from 0 in declaration order and are not the attribute
    /// numbers: None is 0 and STForced 1, but STNotHex is 2 while its attribute carries 1001, so
    /// inserting a member renumbers every later integer value without touching any attribute
    /// number.
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// None is also default(ErrorCode), so an ErrorCode that was never set reads as no error.
        /// </summary>
        [UpdateError(0, "No Error", ErrorType.None, UpdateDeviceType.Any, Recovery.None)]
        None,
        /// <summary>
        /// Each forced-fail entry (this one, PPLForced and ForceFail) is typed PreUpdate with
        /// Recovery.None, unlike the other pre-update entries, which all ask for FixSetup.
        /// </summary>
        [UpdateError(1000, "ST Forced Fail", ErrorType.PreUpdate, UpdateDeviceType.ST, Recovery.None)]
        STForced,

        // Programming start errors
        [UpdateError(1001, "ST Not Hex", ErrorType.PreUpdate, UpdateDeviceType.ST, Recovery.FixSetup)]
        STNotHex,
        [UpdateError(1002, "ST File Not Loaded", ErrorType.PreUpdate, UpdateDeviceType.ST, Recovery.FixSetup)]
        STFileNotLoaded,
        /// <summary>
        /// Connection entries split on timing: this plain not-responding entry asks for PowerCycle,
        /// while the During Programming variant below asks for Reprogram, and the PPL pair follows
        /// the same split.
        /// </summary>
        [UpdateError(1003, "ST Device Not Responding", ErrorType.Connection, UpdateDeviceType.ST, Recovery.PowerCycle)]
        STConnection,
        [UpdateError(1004, "ST Device Not Responding During Programming", ErrorType.Connection, UpdateDeviceType.ST, Recovery.Reprogram)]
        STConnectionProg,
        /// <summary>
        /// Each of the three exception entries (this one, PPLException and Other) carries
        /// Recovery.Unknown.
        /// </summary>
        [UpdateError(1005, "ST Exception", ErrorType.Exception, UpdateDeviceType.ST, Recovery.Unknown)]
        STException,

        // erase error codes
        [UpdateError(1006, "ST Erase Failed Busy", ErrorType.Flash, UpdateDeviceType.ST, Recovery.Reprogram)]
        STEraseFailedBusy,
        [UpdateError(1007, "ST Erase Failed PG", ErrorType.Flash, UpdateDeviceType.ST, Recovery.Reprogram)]
        STEraseFailedPG,
        [UpdateError(1008, "ST Erase Failed WRP", ErrorType.Flash, UpdateDeviceType.ST, Recovery.Reprogram)]
        STEraseFailedWRP,
        [UpdateError(1009, "ST Erase Failed Timeout", ErrorType.Flash, UpdateDeviceType.ST, Recovery.Reprogram)]
        STEraseFailedTimeout,
        [UpdateError(1010, "ST Erase Failed Other", ErrorType.Flash, UpdateDeviceType.ST, Recovery.Reprogram)]
        STEraseFailedOther,

        // regarding getting into prog mode
        [UpdateError(1011, "ST Prog Mode Not Found", ErrorType.EnterProgRecoverable, UpdateDeviceType.ST, Recovery.PowerCycle)]
        STProgNotFound,
        /// <summary>
        /// Every EnterProgRecoverable entry, across ST, PPL and Link, asks for a power cycle.
        /// </summary>
        [UpdateError(1012, "ST Prog Mode Baud", ErrorType.EnterProgRecoverable, UpdateDeviceType.ST, Recovery.PowerCycle)]
        STProgBaud,
        [UpdateError(1013, "ST Prog Mode Baud Up Not Found", ErrorType.EnterProgRecoverable, UpdateDeviceType.ST, Recovery.PowerCycle)]
        STProgBaudUp,

        // Regarding the file to be opened
        [UpdateError(1014, "ST File Not Device", ErrorType.PreUpdate, UpdateDeviceType.ST, Recovery.FixSetup)]
        STNotDevice,
        [UpdateError(1015, "ST File Not Correct Company", ErrorType.PreUpdate, UpdateDeviceType.ST, Recovery.FixSetup)]
        STNotCompany,

        // Regarding flash
        [UpdateError(1016, "ST Flash Failed Busy", ErrorType.Flash, UpdateDeviceType.ST, Recovery.Reprogram)]
        STFlashFailedBusy,
        [UpdateError(1017, "ST Flash Failed PG", ErrorType.Flash, UpdateDeviceType.ST, Recovery.Reprogram)]
        STFlashFailedPG,
        [UpdateError(1018, "ST Flash Failed WRP", ErrorType.Flash, UpdateDeviceType.ST, Recovery.Reprogram)]
        STFlashFailedWRP,
        [UpdateError(1019, "ST Flash Failed Timeout", ErrorType.Flash, UpdateDeviceType.ST, Recovery.Reprogram)]
        STFlashFailedTimeout,
        [UpdateError(1020, "ST Flash Failed No AB", ErrorType.Flash, UpdateDeviceType.ST, Recovery.Reprogram)]
        STFlashFailedNoAB,
        [UpdateError(1021, "ST Flash Failed Verify", ErrorType.Flash, UpdateDeviceType.ST, Recovery.Reprogram)]
        STFlashFailedVerify,
        [UpdateError(1022, "ST Flash Failed Other", ErrorType.Flash, UpdateDeviceType.ST, Recovery.Reprogram)]
        STFlashFailedOther,

        // PPL programming
        [UpdateError(60, "PPL Forced Fail", ErrorType.PreUpdate, UpdateDeviceType.PPL, Recovery.None)]
        PPLForced,

        // Programming start errors
        [UpdateError(61, "PPL Not Hex", ErrorType.PreUpdate, UpdateDeviceType.PPL, Recovery.FixSetup)]
        PPLNotHex,
        [UpdateError(62, "PPL File Not Loaded", ErrorType.PreUpdate, UpdateDeviceType.PPL, Recovery.FixSetup)]
        PPLFileNotLoaded,
        [UpdateError(63, "PPL Device Not Responding", ErrorType.Connection, UpdateDeviceType.PPL, Recovery.PowerCycle)]
        PPLConnection,
        /// <summary>
        /// The attribute number, not the member's position, is the error number: this entry carries
        /// 41 although it sits between entries carrying 63 and 64, so code numbers cannot be
        /// assumed to run in order.
        /// </summary>
        [UpdateError(41, "PPL Device Not Responding During Programming", ErrorType.Connection, UpdateDeviceType.PPL, Recovery.Reprogram)]
        PPLConnectionProg,
        [UpdateError(64, "PPL Exception", ErrorType.Exception, UpdateDeviceType.PPL, Recovery.Unknown)]
        PPLException,

        // erase error codes
        [UpdateError(65, "PPL Erase Failed Busy", ErrorType.Flash, UpdateDeviceType.PPL, Recovery.Reprogram)]
        PPLEraseFailedBusy,
        [UpdateError(66, "PPL Erase Failed PG", ErrorType.Flash, UpdateDeviceType.PPL, Recovery.Reprogram)]
        PPLEraseFailedPG,
        [UpdateError(67, "PPL Erase Failed WRP", ErrorType.Flash, UpdateDeviceType.PPL, Recovery.Reprogram)]
        PPLEraseFailedWRP,
        [UpdateError(68, "PPL Erase Failed Timeout", ErrorType.Flash, UpdateDeviceType.PPL, Recovery.Reprogram)]
        PPLEraseFailedTimeout,
        [UpdateError(69, "PPL Erase Failed Other", ErrorType.Flash, UpdateDeviceType.PPL, Recovery.Reprogram)]
        PPLEraseFailedOther,

        // regarding getting into prog mode
        [UpdateError(70, "PPL Prog Mode Failed", ErrorType.EnterProgRecoverable, UpdateDeviceType.PPL, Recovery.PowerCycle)]
        PPLProgModeFailed,

        // Regarding flash
        [UpdateError(71, "PPL Flash Failed Busy", ErrorType.Flash, UpdateDeviceType.PPL, Recovery.Reprogram)]
        PPLFlashFailedBusy,
        [UpdateError(72, "PPL Flash Failed PG", ErrorType.Flash, UpdateDeviceType.PPL, Recovery.Reprogram)]
        PPLFlashFailedPG,
        [UpdateError(73, "PPL Flash Failed WRP", ErrorType.Flash, UpdateDeviceType.PPL, Recovery.Reprogram)]
        PPLFlashFailedWRP,
        [UpdateError(74, "PPL Flash Failed Timeout", ErrorType.Flash, UpdateDeviceType.PPL, Recovery.Reprogram)]
        PPLFlashFailedTimeout,
        [UpdateError(75, "PPL Flash Failed Other", ErrorType.Flash, UpdateDeviceType.PPL, Recovery.Reprogram)]
        PPLFlashFailedOther,

        // Regarding the file to be opened
        [UpdateError(76, "PPL File Not Obvavia", ErrorType.PreUpdate, UpdateDeviceType.PPL, Recovery.FixSetup)]
        PPLNotObvavia,
        [UpdateError(77, "PPL File No PPL", ErrorType.PreUpdate, UpdateDeviceType.PPL, Recovery.FixSetup)]
        PPLNoPPL,
        [UpdateError(78, "PPL File Not PPL", ErrorType.PreUpdate, UpdateDeviceType.PPL, Recovery.FixSetup)]
        PPLFileNotPPL,

        /// <summary>
        /// Its device is ST and its category Flash, yet its number 79 follows the PPL block and its
        /// recovery is FixSetup rather than the Reprogram the other flash entries use; grouping by
        /// device has to read the attribute's device, not the number range.
        /// </summary>
        [UpdateError(79, "ST Read Protection Error", ErrorType.Flash, UpdateDeviceType.ST, Recovery.FixSetup)]
        STFlashReadProtection,

        // Link (text loader) programming, codes from 2000
        [UpdateError(2000, "Link Forced Fail", ErrorType.PreUpdate, UpdateDeviceType.Link, Recovery.None)]
        ForceFail,
        /// <summary>
        /// Link members carry no device prefix, so names such as InvalidFile and Other belong to
        /// Link alone, as the attribute's UpdateDeviceType shows.
        /// </summary>
        [UpdateError(2001, "Link Invalid File", ErrorType.PreUpdate, UpdateDeviceType.Link, Recovery.FixSetup)]
        InvalidFile,
        [UpdateError(2002, "Link Unable To Load File", ErrorType.PreUpdate, UpdateDeviceType.Link, Recovery.FixSetup)]
        UnableToLoadFile,
        /// <summary>
        /// Despite its name, its attribute files it as a Connection error with Reprogram recovery,
        /// not with the EnterProgRecoverable entries at 2004, 2006 and 2007.
        /// </summary>
        [UpdateError(2003, "Link Connection Timeout During Programming", ErrorType.Connection, UpdateDeviceType.Link, Recovery.Reprogram)]
        ConnectionTimeoutWhilstEnteringProgrammingMode,
        [UpdateError(2004, "Link Unable To Enter Prog Mode", ErrorType.EnterProgRecoverable, UpdateDeviceType.Link, Recovery.PowerCycle)]
        UnableToEnterProgrammingMode,
        [UpdateError(2005, "Link Exception", ErrorType.Exception, UpdateDeviceType.Link, Recovery.Unknown)]
        Other,
        [UpdateError(2006, "Link Error Entering Prog Mode", ErrorType.EnterProgRecoverable, UpdateDeviceType.Link, Recovery.PowerCycle)]
        ErrorWhilstEnteringProgrammingMode,
        [UpdateError(2007, "Link Timeout Entering Prog Mode", ErrorType.EnterProgRecoverable, UpdateDeviceType.Link, Recovery.PowerCycle)]
        TimeoutWhilstEnteringProgrammingMode,
        /// <summary>
        /// Flash-typed like the ST and PPL flash failures, and likewise answered with Reprogram.
        /// </summary>
        [UpdateError(2008, "Link Responce Not Valid", ErrorType.Flash, UpdateDeviceType.Link, Recovery.Reprogram)]
        ResponceNotValid
    }

    /// <summary>
    /// Members have explicit values, so reordering them keeps each category's number; None = 0 is
    /// also default(ErrorType).
    /// </summary>
    public enum ErrorType
    {
        None = 0,

        // pre update
        PreUpdate = 1,

        // trying to enter programming mode
        EnterProgRecoverable = 2,
        EnterProgNon = 3,

        // Connection Errors
        Connection = 4,

        // exceptions -- last resort
        Exception = 5,

        // problems with flash
        Flash = 6,

        // problems with flash write
        ProgramFail = 7,
    }

    /// <summary>
    /// Members take implicit values 0 to 5 in declaration order, so None is 0 and the default, and
    /// inserting a member shifts every value after it.
    /// </summary>
    public enum Recovery
    {
        None,
        FixSetup,
        PowerCycle,
        Reprogram,
        ForceReprogram,
        Unknown
    }
}
