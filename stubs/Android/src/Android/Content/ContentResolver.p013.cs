// Stands in for Android.Content.ContentResolver: content observers, told when content under their URI changes.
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

        public void UnregisterContentObserver(Android.Database.ContentObserver observer)
        {
            lock (_Observers)
            {
                _Observers.RemoveAll(o => o.Value == observer);
            }
        }

        /// <summary>
        /// Tells every observer registered for the URI, or for a URI above it, that it changed.
        /// </summary>
        public void NotifyChange(Android.Net.Uri uri, Android.Database.ContentObserver observer)
        {
            string changed = uri.ToString();
            List<Android.Database.ContentObserver> observers;
            lock (_Observers)
            {
                observers = _Observers.Where(o => changed.StartsWith(o.Key)).Select(o => o.Value).ToList();
            }
            foreach (var contentObserver in observers)
            {
                contentObserver.DispatchChange(contentObserver == observer);
            }
        }
    }
}
