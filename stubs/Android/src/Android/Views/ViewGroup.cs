// Stand-in for Android.Views.ViewGroup: a view holding child views in drawing order (last on top).
using System.Collections.Generic;

namespace Android.Views
{
    public partial class ViewGroup : View, IViewParent
    {
        private readonly List<View> _Children = new List<View>();

        public ViewGroup(Android.Content.Context context) : base(context)
        {
        }

        public partial class LayoutParams : Java.Lang.Object
        {
            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public partial class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
        }

        public int ChildCount
        {
            get { lock (_Children) return _Children.Count; }
        }

        public View GetChildAt(int index)
        {
            lock (_Children)
                return index >= 0 && index < _Children.Count ? _Children[index] : null;
        }

        public void AddView(View child)
        {
            lock (_Children)
            {
                // Android throws when the child already has a parent; here a child of this group
                // moves to the top.
                _Children.Remove(child);
                _Children.Add(child);
            }
            child.Parent = this;
            LayoutChild(child);
        }

        public void AddView(View child, LayoutParams layoutParams)
        {
            child.LayoutParameters = layoutParams;
            AddView(child);
        }

        public void RemoveView(View child)
        {
            bool removed;
            lock (_Children)
                removed = _Children.Remove(child);
            if (removed)
                child.Parent = null;
        }

        public void RemoveAllViews()
        {
            View[] children;
            lock (_Children)
            {
                children = _Children.ToArray();
                _Children.Clear();
            }
            foreach (View child in children)
                child.Parent = null;
        }

        public void BringChildToFront(View child)
        {
            lock (_Children)
            {
                if (_Children.Remove(child))
                    _Children.Add(child);
            }
        }

        /// <summary>Sizes a child from its layout parameters (a negative size fills this group).</summary>
        private void LayoutChild(View child)
        {
            LayoutParams lp = child.LayoutParameters;
            if (lp == null)
                return;
            var margins = lp as MarginLayoutParams;
            int left = margins != null ? margins.LeftMargin : 0;
            int top = margins != null ? margins.TopMargin : 0;
            // Android's -2 (wrap content) also fills here.
            int width = lp.Width >= 0 ? lp.Width : Width;
            int height = lp.Height >= 0 ? lp.Height : Height;
            child.Layout(left, top, left + width, top + height);
        }
    }
}
