// Stands in for Android.OS.Build: the serial number.
namespace Android.OS
{
    public partial class Build
    {
        /// <summary>
        /// The machine's serial number where this user may read it, otherwise "unknown" as on Android.
        /// </summary>
        public static string Serial
        {
            get
            {
                try
                {
                    string serial = System.IO.File.ReadAllText("/sys/class/dmi/id/product_serial").Trim();
                    return serial.Length > 0 ? serial : "unknown";
                }
                catch (System.Exception)
                {
                    return "unknown";
                }
            }
        }
    }
}
