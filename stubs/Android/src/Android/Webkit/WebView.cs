// Stand-in for Android.Webkit.WebView, WebViewClient and WebSettings: a browser view. On the desktop it has no
// native surface; it fetches the page (http, https or file), keeps the history and tells its client when a page
// has finished loading.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Android.Webkit
{
    public partial class WebSettings : Java.Lang.Object
    {
        public enum PluginState
        {
            On,
            OnDemand,
            Off,
        }

        public bool JavaScriptEnabled { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowContentAccess { get; set; }
        public bool MediaPlaybackRequiresUserGesture { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public PluginState Plugins { get; private set; }

        public void SetPluginState(PluginState state)
        {
            Plugins = state;
        }
    }

    public partial class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    public partial class WebView : Android.Views.ViewGroup
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly List<string> _History = new List<string>();
        private int _HistoryIndex = -1;
        private WebViewClient _Client;
        private bool _Destroyed;

        public WebView(Android.Content.Context context) : base(context)
        {
            Settings = new WebSettings();
        }

        public WebSettings Settings { get; private set; }

        public string Url { get; private set; }

        /// <summary>The body of the page last loaded (empty when it could not be fetched).</summary>
        public string PageContent { get; private set; }

        public bool TimersPaused { get; private set; }

        public void SetWebViewClient(WebViewClient client)
        {
            _Client = client;
        }

        public void LoadUrl(string url)
        {
            lock (_History)
            {
                _History.RemoveRange(_HistoryIndex + 1, _History.Count - _HistoryIndex - 1);
                _History.Add(url);
                _HistoryIndex = _History.Count - 1;
            }
            Fetch(url);
        }

        public void LoadData(string data, string mimeType, string encoding)
        {
            Url = "data:" + mimeType;
            PageContent = data;
            Finished(Url);
        }

        public void Reload()
        {
            if (Url != null && !Url.StartsWith("data:", StringComparison.Ordinal))
                Fetch(Url);
            else if (Url != null)
                Finished(Url);
        }

        public bool CanGoBack()
        {
            lock (_History)
                return _HistoryIndex > 0;
        }

        public bool CanGoForward()
        {
            lock (_History)
                return _HistoryIndex < _History.Count - 1;
        }

        public void GoBack()
        {
            string url = null;
            lock (_History)
                if (_HistoryIndex > 0)
                    url = _History[--_HistoryIndex];
            if (url != null)
                Fetch(url);
        }

        public void GoForward()
        {
            string url = null;
            lock (_History)
                if (_HistoryIndex < _History.Count - 1)
                    url = _History[++_HistoryIndex];
            if (url != null)
                Fetch(url);
        }

        public void ClearHistory()
        {
            lock (_History)
            {
                _History.Clear();
                _HistoryIndex = -1;
            }
        }

        /// <summary>
        /// Does nothing here; Android clears the resource cache, and the disk files too when
        /// includeDiskFiles is true.
        /// </summary>
        public void ClearCache(bool includeDiskFiles)
        {
        }

        public void ResumeTimers()
        {
            TimersPaused = false;
        }

        /// <summary>
        /// Only sets a flag here; Android pauses JavaScript timers for every WebView in the
        /// process.
        /// </summary>
        public void PauseTimers()
        {
            TimersPaused = true;
        }

        public void Destroy()
        {
            _Destroyed = true;
            _Client = null;
        }

        private void Fetch(string url)
        {
            Url = url;
            Task.Run(async () =>
            {
                string content = string.Empty;
                try
                {
                    Uri uri;
                    if (url == "about:blank")
                        content = string.Empty;
                    else if (Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile)
                        content = File.ReadAllText(uri.LocalPath);
                    else
                        content = await Http.GetStringAsync(url).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    content = string.Empty;
                }
                if (Url == url)
                {
                    PageContent = content;
                    // Runs on a thread-pool thread here; Android calls WebViewClient methods on
                    // the UI thread.
                    Finished(url);
                }
            });
        }

        private void Finished(string url)
        {
            WebViewClient client = _Client;
            Console.WriteLine("[WebView] loaded " + url + " (" + (PageContent ?? string.Empty).Length + " characters)");
            if (client != null && !_Destroyed)
                client.OnPageFinished(this, url);
        }
    }
}
