/*
 * Draws a pen sprite at the mouse position that shows at full alpha when the mouse moves and fades
 * to invisible over _CursorFadeTime milliseconds. Input reads the mouse state, then Update moves
 * the sprite and runs the fade. After a screen-dimension change, the next _MaxDelayCount updates
 * leave the color alone. The constructor subscribes to two engine events, and Dispose unsubscribes
 * from both.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using RENRORIX.Component;
using System;
using RENRORIX;
using RENRORIX.Contracts;

namespace RENRORIX
{
	public class BasicCursor : SpriteAnimation
	{
		/// <summary>
		/// Fade length in milliseconds. At 650, a move 325 ms ago gives alpha 0.5, which is A =
		/// 127.
		/// </summary>
		protected int _CursorFadeTime = 650;

		#region private variables
		private TimeSpan _FadeStart;

		private bool _Fading = false;

		protected Color _CursorColor = Color.White;

		public MouseState CurrentMouseState;
		#endregion

		#region public properties
		private bool _Enabled = true;

		public bool Enabled
		{
			get
			{
				return _Enabled;
			}
			set
			{
				_Enabled = value;
			}
		}

		/// <summary>
		/// Counts updates since the last reset. It starts at 0, so the first 30 updates after
		/// construction are also delayed.
		/// </summary>
		protected int _DimensionsJustChanged;

		private const int _resetDefaultDimensionsValue = 0;

		private const int _MaxDelayCount = 30;
		#endregion

		public BasicCursor(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
			: base(parentScreen, contentManager, panel)
		{
			_Engine.AddDisplaySizeChangedHandler(this.DisplaySizeChanged);
			_Engine.ScreenDimensionsChanged += this.ScreenDimensionsChanged;

			//load up the pen...
			LoadNewSprite("Pen Cursor.xnb", 1, 1, 0);

			this.CurrentMouseState = _Engine.InputMgr.GetCurrentMouseState(this);

			Position = new Vector2(CurrentMouseState.X, CurrentMouseState.Y);

			// Centers the frame on Position, so the mouse point sits at the middle of the pen.
			Origin = new Vector2(FrameSize.X / 2.0f, FrameSize.Y / 2.0f);
			Scale = new Vector2(0.66f, 0.66f);

			this.Depth = 0.0f;

			Initialized = true;

			// Starts fully transparent, so the cursor stays hidden until the mouse first moves.
			this._CursorColor.A = 0;
			this.ScreenComponentColor = this._CursorColor;
		}

		#region public methods

		public override void Input()
		{
			this.CurrentMouseState = _Engine.InputMgr.GetCurrentMouseState(this);
		}

		private void DisplaySizeChanged(uint _WindowWidth, uint _WindowHeight, uint _DisplayRotation)
		{
			// Maps the sprite's top-left and bottom-right corners to local coordinates and uses
			// the difference as the new size.
			Vector2 screenPosition = _Engine.ScreenToLocalCoord(null, Position);
			Vector2 screenPositionComplete = _Engine.ScreenToLocalCoord(null, new Vector2(Position.X + FrameSize.X, Position.Y + FrameSize.Y));

			int newWidth = (int)(screenPositionComplete.X - screenPosition.X);
			int newHeight = (int)(screenPositionComplete.Y - screenPosition.Y);

			this.Width = newWidth;
			this.Height = newHeight;
		}

		public override void Dispose()
		{
			if (_Engine != null)
			{
				_Engine.RemoveDisplaySizeChangedHandler(this.DisplaySizeChanged);
				_Engine.ScreenDimensionsChanged -= this.ScreenDimensionsChanged;
			}

			base.Dispose();
		}

		public override void Update(GameTime gameTime)
		{
			// Any move restarts the fade clock, so the cursor stays at full alpha while the mouse
			// keeps moving.
			if (Position.X != this.CurrentMouseState.X || Position.Y != this.CurrentMouseState.Y)
			{
				Position = new Vector2(CurrentMouseState.X, CurrentMouseState.Y);

				_Fading = true;
				_FadeStart = _Engine.CurrentGameTime.TotalGameTime;
			}

			//wait until the delay is up to play the events
			if (_DimensionsJustChanged < _MaxDelayCount)
			{
				_DimensionsJustChanged++;
			}
			else
			{
				if (_Fading)
				{
					double currentAlpha = _Engine.CurrentGameTime.TotalGameTime.TotalMilliseconds - _FadeStart.TotalMilliseconds;

					float localAlpha = (float)(((double)_CursorFadeTime - currentAlpha) / (double)_CursorFadeTime);

					localAlpha = MathHelper.Clamp(localAlpha, 0.0f, 1.0f);

					// Ends fading once alpha reaches 0, so later updates skip this block until the
					// next move.
					if (localAlpha == 0.0f)
					{
						_Fading = false;
					}

					_CursorColor.A = (byte)(255 * localAlpha);

					this.ScreenComponentColor = _CursorColor;
				}
			}

			base.Update(gameTime);
		}

		#endregion

		/// <summary>
		/// method to manage the event of the screen dimensions changing. It resets the delay so that the cursor
		/// does not animate right after the change.
		/// </summary>
		/// <param name="width"></param>
		/// <param name="height"></param>
		private void ScreenDimensionsChanged(uint width, uint height)
		{
			//reset the delay so that the cursor wont animate right after the resiution change.
			this._DimensionsJustChanged = BasicCursor._resetDefaultDimensionsValue;
		}
	}
}
