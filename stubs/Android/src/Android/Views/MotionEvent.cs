// Stand-in for Android.Views.MotionEvent: one touch (or pointer) event at a position in a view.
namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    public partial class MotionEvent : Java.Lang.Object
    {
        private float _X;
        private float _Y;

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            return new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, _X = x, _Y = y };
        }

        public long DownTime { get; private set; }
        public long EventTime { get; private set; }
        public MotionEventActions Action { get; private set; }

        /// <summary>Position on the screen; events here are made in screen coordinates.</summary>
        public float RawX
        {
            get { return _X; }
        }

        public float RawY
        {
            get { return _Y; }
        }

        public float GetX()
        {
            return _X;
        }

        public float GetY()
        {
            return _Y;
        }
    }
}
