// Stands in for Android.Database.ContentObserver: a callback for changes of content, run through its handler.
namespace Android.Database
{
    public abstract partial class ContentObserver : Java.Lang.Object
    {
        private readonly Android.OS.Handler _Handler;

        protected ContentObserver(Android.OS.Handler handler)
        {
            _Handler = handler;
        }

        public virtual void OnChange(bool selfChange)
        {
        }

        public void DispatchChange(bool selfChange)
        {
            if (_Handler != null)
            {
                _Handler.Post(() => OnChange(selfChange));
            }
            else
            {
                OnChange(selfChange);
            }
        }
    }
}
