// Stands in for Android.Content.ContentResolver: the content observers registered for a URI.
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
    }
}
