// Stand-in for Android.Views.ViewTreeObserver: listeners told when the layout of a view tree changes.
using System.Collections.Generic;

namespace Android.Views
{
    public partial class ViewTreeObserver : Java.Lang.Object
    {
        private readonly List<IOnGlobalLayoutListener> _Listeners = new List<IOnGlobalLayoutListener>();

        public partial interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }

        /// <summary>
        /// Unlike Android, never throws once the observer is no longer alive.
        /// </summary>
        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
        {
            lock (_Listeners)
                _Listeners.Add(listener);
        }

        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
        {
            lock (_Listeners)
                _Listeners.Remove(listener);
        }

        public void DispatchOnGlobalLayout()
        {
            IOnGlobalLayoutListener[] listeners;
            lock (_Listeners)
                listeners = _Listeners.ToArray();
            foreach (IOnGlobalLayoutListener listener in listeners)
                listener.OnGlobalLayout();
        }
    }
}
