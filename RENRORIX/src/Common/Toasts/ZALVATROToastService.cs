/*
 * Shows Android toast messages for the game, mapping the shared position and length enums onto
 * Android gravity flags, margins and toast durations. Every ShowToast overload ends in the
 * four-argument one. That overload first replaces any previous toast through CreateNewToast, then
 * sets text, gravity, offset, margins and duration before calling Show. Only one toast is held at
 * a time in _Toast. CleanUpToast cancels and disposes it, and Dispose runs the same cleanup.
 */
namespace Common.Toasts
{
    using global::Android.Views;
    using global::Android.Widget;
    using RENRORIX.Contracts;
    using Microsoft.Xna.Framework;
    using System;

    public class ZALVATROToastService : IFWIToastService, IDisposable
    {
        /// <summary>
        /// The most recently created toast, or null before the first call and after cleanup; each
        /// ShowToast call cancels and replaces it.
        /// </summary>
        Toast _Toast;

        /// <summary>
        /// Margin passed to Toast.SetMargin, where Android reads it as a share of the container
        /// size, so .05f keeps the toast 5% away from the edge it sits against.
        /// </summary>
        readonly float _DefaultMargins = .05f;

        public ZALVATROToastService()
        {

        }

        public bool ShowToast(string text, ZALVATROToastPosition gravity)
        {
            // Defaults to a short duration and, through the next overload, to no offset.
            return ShowToast(text, gravity, ZALVATROToastLength.Short);
        }

        public bool ShowToast(string text, ZALVATROToastPosition gravity, ZALVATROToastLength length)
        {
            return ShowToast(text, gravity, length, Vector2.Zero);
        }

        public bool ShowToast(string text, ZALVATROToastPosition gravity, ZALVATROToastLength length, Vector2 offset)
        {
            bool result = false;

            // A fresh toast is made on every call, cancelling one still on screen, so rapid calls
            // show only the newest message.
            CreateNewToast();
            if (_Toast != null)
            {
                GravityFlags flag = GetGravity(gravity);
                Vector2 margins = GetMarginsBasedOnGravity(flag);

                _Toast.SetText(text);
                // The offset is truncated to whole pixels, so (12.7, -3.9) becomes 12 and -3 along
                // the gravity axes.
                _Toast.SetGravity(flag, (int)offset.X, (int)offset.Y);
                _Toast.SetMargin(margins.X, margins.Y);
                _Toast.Duration = GetToastLength(length);
                _Toast.Show();
            }

            return result;
        }

        private void CreateNewToast()
        {
            CleanUpToast();
            // Game.Activity, the MonoGame Android activity, must be set before this runs; the
            // empty text and short length are overwritten in ShowToast.
            _Toast = Toast.MakeText(Microsoft.Xna.Framework.Game.Activity, string.Empty, ToastLength.Short);
        }

        private GravityFlags GetGravity(ZALVATROToastPosition gravity)
        {
            // Any position not matched below falls back to bottom center.
            GravityFlags result = GravityFlags.Bottom | GravityFlags.CenterHorizontal;

            switch (gravity)
            {
                case ZALVATROToastPosition.BottomCenter:
                {
                    result = GravityFlags.Bottom | GravityFlags.CenterHorizontal;
                    break;
                }
                case ZALVATROToastPosition.BottomLeft:
                {
                    result = GravityFlags.Bottom | GravityFlags.Left;
                    break;
                }
                case ZALVATROToastPosition.BottomRight:
                {
                    result = GravityFlags.Bottom | GravityFlags.Right;
                    break;
                }
                case ZALVATROToastPosition.CenterLeft:
                {
                    result = GravityFlags.Left | GravityFlags.CenterVertical;
                    break;
                }
                case ZALVATROToastPosition.CenterRight:
                {
                    result = GravityFlags.Right | GravityFlags.CenterVertical;
                    break;
                }
                case ZALVATROToastPosition.Center:
                {
                    result = GravityFlags.CenterVertical | GravityFlags.CenterHorizontal;
                    break;
                }
                case ZALVATROToastPosition.TopCenter:
                {
                    result = GravityFlags.Top | GravityFlags.CenterHorizontal;
                    break;
                }
                case ZALVATROToastPosition.TopLeft:
                {
                    result = GravityFlags.Top | GravityFlags.Left;
                    break;
                }
                case ZALVATROToastPosition.TopRight:
                {
                    result = GravityFlags.Top | GravityFlags.Right;
                    break;
                }
            }

            return result;
        }

        private Vector2 GetMarginsBasedOnGravity(GravityFlags flag)
        {
            Vector2 margins = Vector2.Zero;

            // Android's Left (0x03) and Right (0x05) include the CenterHorizontal bit 0x01, and
            // Top (0x30) and Bottom (0x50) include CenterVertical 0x10, so HasFlag matches only a
            // real edge: BottomLeft gets (.05, .05), CenterLeft gets (.05, 0) and Center gets (0,
            // 0).
            if (flag.HasFlag(GravityFlags.Left) || flag.HasFlag(GravityFlags.Right))
            {
                margins.X = _DefaultMargins;
            }

            if (flag.HasFlag(GravityFlags.Top) || flag.HasFlag(GravityFlags.Bottom))
            {
                margins.Y = _DefaultMargins;
            }

            return margins;
        }

        private ToastLength GetToastLength(ZALVATROToastLength length)
        {
            // Lengths not matched below fall back to Short.
            ToastLength result = ToastLength.Short;

            switch (length)
            {
                case ZALVATROToastLength.Short:
                {
                    result = ToastLength.Short;
                    break;
                }
                case ZALVATROToastLength.Long:
                {
                    result = ToastLength.Long;
                    break;
                }
            }

            return result;
        }

        private void CleanUpToast()
        {
            if (_Toast != null)
            {
                // Cancel hides the toast if it is showing before the native wrapper is released
                // and the field cleared, so a second cleanup does nothing.
                _Toast.Cancel();
                _Toast.Dispose();
                _Toast = null;
            }
        }

        public void Dispose()
        {
            CleanUpToast();
        }
    }
}
