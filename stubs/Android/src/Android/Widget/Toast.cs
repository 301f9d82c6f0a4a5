// Stands in for Android.Widget.Toast: a short message over the app; shown here by writing it to the console.
using System;
using Android.Views;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public partial class Toast : Java.Lang.Object
    {
        private string _Text;
        private GravityFlags _Gravity;

        public ToastLength Duration { get; set; }

        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration)
        {
            return new Toast { _Text = text, Duration = duration };
        }

        public void SetText(string s)
        {
            _Text = s;
        }

        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset)
        {
            _Gravity = gravity;
        }

        public void SetMargin(float horizontalMargin, float verticalMargin)
        {
        }

        public void Show()
        {
            Console.WriteLine("[Toast] {0} ({1}, {2})", _Text, _Gravity, Duration);
        }

        /// <summary>
        /// Does nothing here; Android hides the toast.
        /// </summary>
        public void Cancel()
        {
        }
    }
}
