// Stands in for Android.Provider.CalendarContract: the calendar events URI and the names of event fields.
namespace Android.Provider
{
    public enum EventsAvailability
    {
        Busy = 0,
        Free = 1,
        Tentative = 2,
    }

    public partial class CalendarContract : Java.Lang.Object
    {
        public partial class Events : Java.Lang.Object
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.calendar/events");

            public partial class InterfaceConsts : Java.Lang.Object
            {
                public const string AccessLevel = "accessLevel";
                public const string Availability = "availability";
            }
        }
    }
}
