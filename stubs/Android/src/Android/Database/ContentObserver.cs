// Stands in for Android.Database.ContentObserver: a callback for changes of content under a URI.
namespace Android.Database
{
    public abstract partial class ContentObserver : Java.Lang.Object
    {
        protected ContentObserver(Android.OS.Handler handler)
        {
        }

        public virtual void OnChange(bool selfChange)
        {
        }
    }
}
