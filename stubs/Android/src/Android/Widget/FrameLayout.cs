// Stand-in for Android.Widget.FrameLayout: a view group whose children are placed by gravity and margins.
using Android.Views;

namespace Android.Widget
{
    public partial class FrameLayout : ViewGroup
    {
        public FrameLayout(Android.Content.Context context) : base(context)
        {
        }

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height)
            {
                Gravity = gravity;
            }

            public GravityFlags Gravity { get; set; }
        }
    }
}
