// Stand-in for Android.App.Activity: orientation request, the window and its native views, the UI thread and
// permission requests (answered after the life-cycle step that made them).
using System;
using Android.Content.PM;
using Android.Views;

namespace Android.App
{
    public partial class Activity
    {
        private Window _Window;
        private readonly System.Collections.Generic.Queue<Tuple<string[], int>> _PermissionRequests = new System.Collections.Generic.Queue<Tuple<string[], int>>();

        public virtual ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        public Window Window
        {
            get
            {
                if (_Window == null)
                    _Window = new Window(this);
                return _Window;
            }
        }

        /// <summary>Adds a view over the content (the game view) of the window.</summary>
        public void AddContentView(View view, ViewGroup.LayoutParams layoutParams)
        {
            ((ViewGroup)Window.DecorView).AddView(view, layoutParams);
        }

        /// <summary>The desktop has no separate UI thread: the action runs in the calling thread.</summary>
        public void RunOnUiThread(Action action)
        {
            action();
        }

        /// <summary>
        /// The request is answered once the current life-cycle step is over, as the user answers the
        /// platform's dialog: each permission as CheckCallingOrSelfPermission finds it.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Console.WriteLine("[Permissions] request {0}: {1}", requestCode, string.Join(", ", permissions));
            _PermissionRequests.Enqueue(Tuple.Create(permissions, requestCode));
        }

        /// <summary>
        /// Answers the requests made so far, and those made while answering them.
        /// </summary>
        protected void AnswerPermissionRequests()
        {
            while (_PermissionRequests.Count > 0)
            {
                var request = _PermissionRequests.Dequeue();
                var results = new Permission[request.Item1.Length];
                for (int i = 0; i < results.Length; i++)
                    results[i] = CheckCallingOrSelfPermission(request.Item1[i]);
                Console.WriteLine("[Permissions] answer {0}: {1}", request.Item2, string.Join(", ", results));
                OnRequestPermissionsResult(request.Item2, request.Item1, results);
            }
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
