// Stands in for Android.App.AlarmType: the clock an alarm time refers to.
namespace Android.App
{
    public enum AlarmType
    {
        /// <summary>
        /// Wall clock time in milliseconds since 1970-01-01 UTC.
        /// </summary>
        Rtc = 1,
    }
}
