// Stands in for Android.Content.ContentResolver: the content observers registered for a URI, told of its changes.
using System.Collections.Generic;
using System.Linq;

namespace Android.Content
{
    public partial class ContentResolver
    {
        private readonly List<KeyValuePair<string, Android.Database.ContentObserver>> _Observers = new List<KeyValuePair<string, Android.Database.ContentObserver>>();

        public void RegisterContentObserver(Android.Net.Uri uri, bool notifyForDescendants, Android.Database.ContentObserver observer)
        {
            lock (_Observers)
            {
                _Observers.Add(new KeyValuePair<string, Android.Database.ContentObserver>(uri.ToString(), observer));
            }
        }

        /// <summary>
        /// Calls the observers registered for the URI or, with descendants, for a URI above it,
        /// in the calling thread.
        /// </summary>
        public void NotifyChange(Android.Net.Uri uri, Android.Database.ContentObserver observer)
        {
            string changed = uri.ToString();
            List<Android.Database.ContentObserver> observers;
            lock (_Observers)
            {
                observers = _Observers.Where(o => changed == o.Key || changed.StartsWith(o.Key + "/")).Select(o => o.Value).ToList();
            }
            foreach (Android.Database.ContentObserver registered in observers)
            {
                registered.OnChange(registered == observer);
            }
        }

        public void UnregisterContentObserver(Android.Database.ContentObserver observer)
        {
            lock (_Observers)
            {
                _Observers.RemoveAll(o => o.Value == observer);
            }
        }
    }
}
