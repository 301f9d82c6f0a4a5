using System;
namespace ContentManager.Util
{
    /// <summary>
    /// This class contains information about the version of the Util assembly.
    /// </summary>
    public static class VersionInfo
    {
        /// <summary>
        /// The major, minor, revision, and build numbers of the assembly using the format #.#.#.#.<br/>
        /// The values of the constant string fields in this class set the version.
        /// </summary>
        public const String Version = "5.2.0.0";

        // the version number date in component architecture projects
        public const String ProductVersion = "";

        /// <summary>
        /// The copyright field for the assembly.
        /// </summary>
        public const String Copyright = "Copyright © 2015";

        /// <summary>
        /// The company field for the assembly.
        /// </summary>
        public const String Company = "Sample Software, LLC";

        /// <summary>
        /// Internal tag here if there is any, otherwise, just leave blank and it<br/>
        /// will not show up in anything.<br/>
        /// When used, format is dash/underscore followed by # e.g. 5.2.1234_A19 for alpha build 19.<br/>
        /// A - Alpha A# before beta, dash before rc, 5.2.1234-A19<br/>
        /// B - Beta  B# before rc, dash before release, 5.2.1234_B10<br/>
        /// RC - Release Candidate RC#, 5.2.1234-RC10<br/>
        /// RL - Release RL#, 5.2.1234_RL113<br/>
        /// P - Patch (built against latest release tag) P#, 5.2.1234.4-P17 <br/>
        /// MB - Minor Bug-fix MB# (can get special OTA), 5.2.1234-MB16<br/>
        /// MBP - Minor Bug-fix Patch MBP# (built against latest minor bugfix tag) 5.2.1234.3-MBP2<br/>
        ///    Used for release tag comparison in sorting and comparing tags.
        /// </summary>
        public const String InternalTag = "";
    }
}
