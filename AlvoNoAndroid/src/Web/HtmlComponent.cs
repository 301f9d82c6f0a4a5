using Common;
using RENRORIX;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using RENRORIX.Contracts;
using System;
using System.Linq;

namespace AlvoNo.Web
{
	public class HtmlComponent : WebComponent
	{
		private const double ForceDoneMilliseconds = 30000d;

		public HtmlComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
			: base(parentScreen, contentManager, panel)
		{
		}

        #region Deconstruction

        public override void Dispose()
        {
            // Status is set before base disposal so that anything reading StatusCode during
            // teardown sees 101.
            this.StatusCode = 101;

			try
            {
                base.Dispose();
            }
            catch (Exception ex)
            {
                // A failure in base disposal is logged and swallowed, so disposing the owning item
                // continues.
                _Log?.Error(ex);
            }
        }

        #endregion

		// For HTML pages, we want to force the component to finish its timer after 30 seconds to avoid hanging in the situation where
		// we did not get an end event for some reason, such as the page turning to a PDF. But HTML pages and other web pages have
		// no other way of knowing they are done early (like we have with videos). So here is the altered version of CheckDone() for
		// HTML Pages that uses the 30 second limit.
		protected override void CheckDone()
		{
			if (!_Done)
			{
				double maxMilliseconds;

				// Statuses 0, 3 and 100 run for the full effective duration with no cap. Status 2
				// is capped at 30 seconds, and any other status uses the 30-second limit alone.
				switch (StatusCode)
				{
					case 0:
					case 3:
					case 100:
						maxMilliseconds = this.EffectiveDuration;
						break;

					case 2:
						// Example: an exact duration of 45000 ms gives min(45000, 30000) = 30000,
						// so the page ends at 30 seconds; 10000 ms ends at 10 seconds.
						if (EffectiveDuration > 0 && this.ExactDuration)
						{
							// The web page plays for as long as the duration is set to, but never longer than the limit.
							maxMilliseconds = Math.Min(this.EffectiveDuration, ForceDoneMilliseconds);
						}
						else
						{
							maxMilliseconds = ForceDoneMilliseconds;
						}
						break;

					default:
						maxMilliseconds = ForceDoneMilliseconds;
						break;
				}

				// A limit of zero or less never marks the component done here.
				if (maxMilliseconds > 0)
				{
					TimeSpan playSpan = TimeSpan.Zero;
					// Elapsed time is measured from the exact-duration start when ExactDuration is
					// set, otherwise from when content actually began, both in game time.
					if (ExactDuration)
					{
						playSpan = _Engine.CurrentGameTime.TotalGameTime - _ExactDurationStartTime;
					}
					else
					{
						playSpan = _Engine.CurrentGameTime.TotalGameTime - _ActualContentStartTime;
					}

					// Strictly greater, so done is set on the first frame past the limit, not at
					// it.
					if (playSpan.TotalMilliseconds > maxMilliseconds)
					{
						_Done = true;
					}
				}
			}
		}
	}
}
