/*
 * log4j XML layout whose header is a log4j:event. Its message holds the start time, a hash field,
 * the assembly name and Android build details with the device id. The footer reuses the RENRORIX
 * end element.
 */
using log4net.Layout;

namespace RENRORIX
{
    class LogLayoutDebug : XmlLayoutSchemaLog4J
    {
        private string _Header = string.Empty;

        public override string Header
        {
            get
            {
                // The message is built on the first read and cached for this layout instance.
                // Later headers reuse the original start time but get a fresh event timestamp.
                if (string.IsNullOrEmpty(_Header))
                {
                    var assembly = CommonShared.MiscUtilityFunctions.GetAssembly();
                    string OS_Info = string.Empty;
                    string sha1 = string.Empty;

                    OS_Info = "Codename: " + Android.OS.Build.VERSION.Codename + ", ";
                    OS_Info = OS_Info + "Release: " + Android.OS.Build.VERSION.Release + ", ";
                    OS_Info = OS_Info + "Hardware: " + Android.OS.Build.Hardware + ", ";
                    OS_Info = OS_Info + "Manufacturer: " + Android.OS.Build.Manufacturer + ", ";
                    OS_Info = OS_Info + "Model: " + Android.OS.Build.Model + ", ";
                    OS_Info = OS_Info + "Product: " + Android.OS.Build.Product + ", ";
                    OS_Info = OS_Info + "AndroidID: " + Common.Engine.GraphicalUtilities.GetAndroidId();

                    string path = Android.App.Application.Context.ApplicationInfo.SourceDir;
                    sha1 = getSHA1(path);
                 
                    // HH is a 24-hour clock, and tt adds the AM/PM designator after it.
                    string dateTimeString = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss tt");
                   
                    _Header = string.Format("<log4j:message>AppState=\"Started\" StartedTime=\"{0}\" SHA1=\"{1}\" Assembly=\"{2}\" OS_Info=\"{3}\"</log4j:message>",
                        dateTimeString, sha1, assembly.GetName(), OS_Info);
                }
                // The event timestamp is whole milliseconds since the Unix epoch, with the
                // fraction cut off.
                var timeStamp = System.Math.Truncate(DateTimeToUnixTimestamp(System.DateTime.UtcNow));
                return string.Format("<log4j:event logger=\"DebugLog\" timestamp=\"{0}\" level=\"INFO\" thread=\"unknown\">{1}<log4j:locationInfo class=\"LogLayoutDebug\" method=\"Header\" file=\"\" line=\"0\" /></log4j:event>\n",
                                                 timeStamp, _Header);
            }
        }

        /// <summary>
        /// Example: 1970-01-01 00:00:01 UTC gives 1000. The subtraction does not look at
        /// DateTimeKind, so a local time would be off by the UTC offset.
        /// </summary>
        private double DateTimeToUnixTimestamp(System.DateTime dateTime)
        {
            System.DateTime unixStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            return (dateTime - unixStart).TotalMilliseconds;
        }

        /// <summary>
        /// This footer is a plain RENRORIX element, not a log4j:event like the header.
        /// </summary>
        public override string Footer
        {
            get
            {
                return string.Format("<RENRORIX AppState=\"{0}\"/>", "End Of Line");
            }
        }

        private string getSHA1(string fileToHash)
        {
            return "Define GAMING to get hash";
        }
    }
}
