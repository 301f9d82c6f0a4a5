// Stand-in for Android.Views.View: a rectangle of the window with layout, visibility, listeners and touch/key
// dispatch. Nothing is drawn natively on the desktop; the game draws everything it shows.
using System;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum LayerType
    {
        None = 0,
        Software = 1,
        Hardware = 2,
    }

    public enum DrawingCacheQuality
    {
        Auto = 0,
        Low = 524288,
        High = 1048576,
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 1073741824,
        AtMost = -2147483648,
    }

    public partial class View : Java.Lang.Object
    {
        private IOnClickListener _ClickListener;
        private IOnKeyListener _KeyListener;
        private ViewTreeObserver _ViewTreeObserver;
        private readonly IBinder _WindowToken = new IBinder();

        public View(Android.Content.Context context)
        {
            Context = context;
        }

        public partial interface IOnClickListener
        {
            void OnClick(View v);
        }

        public partial interface IOnKeyListener
        {
            bool OnKey(View v, Keycode keyCode, KeyEvent e);
        }

        public partial class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; private set; }
        }

        public static partial class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
            {
                return (size & 0x3FFFFFFF) | (int)mode;
            }
        }

        public event EventHandler<TouchEventArgs> Touch;

        public Android.Content.Context Context { get; private set; }

        public IViewParent Parent { get; internal set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public ViewStates Visibility { get; set; }

        public int Left { get; set; }
        public int Top { get; set; }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public float TranslationX { get; set; }
        public float TranslationY { get; set; }

        public bool VerticalScrollBarEnabled { get; set; }
        public bool HorizontalScrollBarEnabled { get; set; }
        public bool DrawingCacheEnabled { get; set; }
        public DrawingCacheQuality DrawingCacheQuality { get; set; }
        public bool IsFocused { get; private set; }

        internal Android.Graphics.Color BackgroundColor { get; private set; }

        public IBinder WindowToken
        {
            get { return _WindowToken; }
        }

        public View RootView
        {
            get
            {
                View view = this;
                while (view.Parent is View)
                    view = (View)view.Parent;
                return view;
            }
        }

        public ViewTreeObserver ViewTreeObserver
        {
            get
            {
                View root = RootView;
                if (root._ViewTreeObserver == null)
                    root._ViewTreeObserver = new ViewTreeObserver();
                return root._ViewTreeObserver;
            }
        }

        /// <summary>Places the view; a change of size is reported to the global layout listeners.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            bool changed = Left != l || Top != t || Width != r - l || Height != b - t;
            Left = l;
            Top = t;
            Width = r - l;
            Height = b - t;
            if (changed)
                ViewTreeObserver.DispatchOnGlobalLayout();
        }

        /// <summary>The view as a bitmap: native views are not drawn here, so it holds the background colour.</summary>
        public Android.Graphics.Bitmap DrawingCache
        {
            get { return GetDrawingCache(false); }
        }

        public Android.Graphics.Bitmap GetDrawingCache(bool autoScale)
        {
            var bitmap = Android.Graphics.Bitmap.CreateBitmap(System.Math.Max(1, Width), System.Math.Max(1, Height), Android.Graphics.Bitmap.Config.Argb8888);
            new Android.Graphics.Canvas(bitmap).DrawColor(BackgroundColor, Android.Graphics.PorterDuff.Mode.Src);
            return bitmap;
        }

        public void BuildDrawingCache(bool autoScale)
        {
        }

        /// <summary>
        /// Does nothing, unlike Android; sizes come only from Layout.
        /// </summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        public void SetBackgroundColor(Android.Graphics.Color color)
        {
            BackgroundColor = color;
        }

        public void SetLayerType(LayerType layerType, Android.Graphics.Paint paint)
        {
        }

        /// <summary>
        /// Padding is ignored here.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public void SetOnClickListener(IOnClickListener listener)
        {
            _ClickListener = listener;
        }

        public void SetOnKeyListener(IOnKeyListener listener)
        {
            _KeyListener = listener;
        }

        public bool RequestFocus()
        {
            // Always succeeds and is never cleared; Android refuses views that cannot take focus.
            IsFocused = true;
            return true;
        }

        public bool PerformClick()
        {
            if (_ClickListener == null)
                return false;
            _ClickListener.OnClick(this);
            return true;
        }

        /// <summary>Raises Touch for the event; when no handler takes it, the view's own handling runs.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            EventHandler<TouchEventArgs> handler = Touch;
            if (handler != null)
            {
                var args = new TouchEventArgs(true, e);
                handler(this, args);
                if (args.Handled)
                    return true;
            }
            return OnTouchEvent(e);
        }

        /// <summary>A tap (up inside the view) is a click.</summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            // Any Up inside the bounds clicks, even when the press began elsewhere; Android also
            // needs the press to start on the view.
            if (e.Action == MotionEventActions.Up && e.GetX() >= 0 && e.GetY() >= 0 && e.GetX() < Width && e.GetY() < Height)
                return PerformClick();
            return _ClickListener != null;
        }

        /// <summary>Key events go to the key listener first; when it does not take them, to the view.</summary>
        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            if (_KeyListener != null && _KeyListener.OnKey(this, e.KeyCode, e))
                return true;
            return OnKeyEvent(e);
        }

        protected virtual bool OnKeyEvent(KeyEvent e)
        {
            return false;
        }
    }

    /// <summary>The window token of a view.</summary>
    public partial class IBinder : Java.Lang.Object
    {
    }

    public partial interface IViewParent
    {
    }
}
