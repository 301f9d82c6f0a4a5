/*
 * Draws a large menu button as stacked sprite layers, a border, an accent band and a fill, with a
 * text line centred in a 70-pixel top band and a square icon below it. The three layers load in
 * Initialize, and the Depth, Visible and Position overrides forward every change to them, holding
 * their order with small depth offsets. SetUpBigMenuButton applies text, icon and colors;
 * CalculateTextAndIconPositionSize derives the icon size and text scale from the button height and
 * the fixed band sizes; and Draw picks the accent tint from the button state and the disabled
 * flag.
 */
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Common.MenuCreation
{
	public class BigMenuButton : IconButton
	{
		private SpriteAnimation _BorderImage;

		private SpriteAnimation _AccentImage;

		private SpriteAnimation _FillImage;

		/// <summary>
		/// Fixed sizes in pixels for the top accent band that holds the text, the bottom accent
		/// band, and the border thickness, which layout counts four times when sizing the icon.
		/// </summary>
		private int _AccentImage_TopHeight = 70;

		private int _AccentImage_BottomHeight = 12;

		private int _BorderImage_Size = 10;

		public BigMenuButton(string id, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, Vector2 position, int width, int height, ButtonBase.ButtonType btntype = ButtonBase.ButtonType.Momentary, ButtonBase.OSButtonState startingstate = ButtonBase.OSButtonState.Up, string upTextureName = null, string downTextureName = null, string highlightTextureName = null, string disabledTexturename = null)
			: base(id, parentScreen, contentManager, panel, position, width, height, btntype, startingstate, upTextureName, downTextureName, highlightTextureName, disabledTexturename)
		{
			// Until SetUpBigMenuButton scales it, text may use the whole top band.
			_AvailableTextHeight = _AccentImage_TopHeight;
		}

		public BigMenuButton(string id, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, Vector2 position, int width, int height, ButtonBase.ButtonType btntype, ButtonBase.OSButtonState startingstate, string upTextureName, string downTextureName, string highlightTextureName, string disabledTextureName, Keys hotkey)
			: base(id, parentScreen, contentManager, panel, position, width, height, btntype, startingstate, upTextureName, downTextureName, highlightTextureName, disabledTextureName, hotkey)
		{
			_AvailableTextHeight = _AccentImage_TopHeight;
		}

		protected override void Initialize()
		{
			_BorderImage = new SpriteAnimation(Parent, _ContentManager, Panel);
			_BorderImage.LoadNewSprite("menu-button-border.xnb", 1, 1, 0);
			_AccentImage = new SpriteAnimation(Parent, _ContentManager, Panel);
			_AccentImage.LoadNewSprite("menu-button-accents.xnb", 1, 1, 0);
			_FillImage = new SpriteAnimation(Parent, _ContentManager, Panel);
			_FillImage.LoadNewSprite("menu-button-main-bg.xnb", 1, 1, 0);
			// The layers are created before base.Initialize. Reassigning Depth, Position and
			// Visible afterwards pushes the current values into them, because any earlier
			// assignment found them null.
			base.Initialize();
            Depth = _Depth;
            Position = _Position;
            Visible = base.Visible;
			CalculateTextAndIconPositionSize();
		}

		public override float Depth
		{
			get
			{
				return base.Depth;
			}
			set
			{
				base.Depth = value;
				if (_BorderImage != null)
				{
					// Border, accent and fill sit 0.0003, 0.0002 and 0.0001 below the button
					// depth, which keeps their relative order at whatever depth the button takes.
					_BorderImage.Depth = base.Depth - 0.0003f;
				}
				if (_AccentImage != null)
				{
					_AccentImage.Depth = base.Depth - 0.0002f;
				}
				if (_FillImage != null)
				{
					_FillImage.Depth = base.Depth - 0.0001f;
				}
			}
		}

		public override bool Visible
		{
			get
			{
				return base.Visible;
			}
			set
			{
				base.Visible = value;
				if (_BorderImage != null)
				{
					_BorderImage.Visible = value;
				}
				if (_AccentImage != null)
				{
					_AccentImage.Visible = value;
				}
				if (_FillImage != null)
				{
					_FillImage.Visible = value;
				}
			}
		}

		public override Vector2 Position
		{
			get
			{
				return base.Position;
			}
			set
			{
				base.Position = value;
				// All three layers share the button's top-left corner.
				if (_BorderImage != null)
				{
					_BorderImage.Position = base.Position;
				}
				if (_AccentImage != null)
				{
					_AccentImage.Position = base.Position;
				}
				if (_FillImage != null)
				{
					_FillImage.Position = base.Position;
				}
			}
		}

		public void SetUpBigMenuButton(string iconLocation, string text, Color textColor, Color iconColor, float fontHeightPercent, Vector4 padding, Color upColor, Color downColor, Color _borderColor, Color _fillColor, bool bold = true)
		{
			// The text band is the top band scaled by fontHeightPercent, so 0.5 gives 35 pixels.
			_AvailableTextHeight = (int)((float)_AccentImage_TopHeight * fontHeightPercent);
			SetUpButton(iconLocation, text, textColor, iconColor, fontHeightPercent, 0, padding, ContentAlignment.CENTER, upColor, downColor, bold, true);
			if (_BorderImage != null)
			{
				_BorderImage.ScreenComponentColor = _borderColor;
			}
			if (_AccentImage != null)
			{
				// The accent takes _UpColor rather than an argument, and Draw overwrites its color
				// every frame with the state color.
				_AccentImage.ScreenComponentColor = _UpColor;
			}
			if (_FillImage != null)
			{
				_FillImage.ScreenComponentColor = _fillColor;
			}
		}

		protected override void CalculateTextAndIconPositionSize()
		{
			// The icon side is the height left after padding Y and W, four border widths and both
			// accent bands. Height 300 with padding 10 and 10 gives 300 - 20 - 40 - 12 - 70 = 158.
			float num = (float)Height - Padding.Y - Padding.W - (float)(_BorderImage_Size * 4) - (float)_AccentImage_BottomHeight - (float)_AccentImage_TopHeight;
			if (_Button_Icon != null)
			{
				_Button_Icon.Height = (int)num;
				_Button_Icon.Width = (int)num;
				_Button_Icon.Origin = new Vector2(_Button_Icon.FrameSize.X / 2f, _Button_Icon.FrameSize.X / 2f);
				// The icon is centred horizontally, and its centre sits below the top padding, two
				// borders and the top band. With Position.Y 0 and the numbers above, that is 10 +
				// 79 + 20 + 70 = 179.
				_Button_Icon.Position = new Vector2(Position.X + (float)(Width / 2), Position.Y + Padding.Y + (float)(_Button_Icon.Height / 2) + (float)(_BorderImage_Size * 2) + (float)_AccentImage_TopHeight);
				// Text is laid out only when an icon exists; without an icon, its position and
				// scale keep their previous values.
				if (_Button_Text != null && _Font != null && !string.IsNullOrEmpty(_Button_Text))
				{
					int avail_height = _AccentImage_TopHeight;
					Vector2 vector = _Font.MeasureString(_Button_Text);
					// The scale is the smaller of the width fit and the top-band fit times
					// fontSizeHeightPercent, and it is applied to both axes. Text measuring 200 by
					// 40 in a 250-wide button at 0.5 gives 1.25 and 0.875, so 0.875 is used.
					_FontScale = new Vector2((float)Width / vector.X, (float)avail_height / vector.Y * fontSizeHeightPercent);
					if (_FontScale.X < _FontScale.Y)
					{
						_FontScale.Y = _FontScale.X;
					}
					else
					{
						_FontScale.X = _FontScale.Y;
					}
					// Text is centred on the icon's X and vertically on the middle of the top
					// band, which starts one border below the top.
					_Button_Text_Position = new Vector2(_Button_Icon.Position.X - vector.X * _FontScale.X / 2f, Position.Y + (float)_BorderImage_Size + (float)(_AccentImage_TopHeight / 2) - vector.Y * _FontScale.Y / 2f);
				}
			}
			// Each layout pass moves the layers back to the button's corner.
			if (_BorderImage != null)
			{
				_BorderImage.Position = Position;
			}
			if (_AccentImage != null)
			{
				_AccentImage.Position = Position;
			}
			if (_FillImage != null)
			{
				_FillImage.Position = Position;
			}
		}

		public override void Draw()
		{
			if (!Visible)
			{
				return;
			}
			if (base.IsDisabled && DisabledTextureName != null)
			{
				// When a disabled texture is set, it alone replaces the state background; border,
				// fill, text and icon are still drawn afterwards.
				_Engine.DrawSpriteObject(Panel, _DisabledButtonTexture, Position, _TextureRect, ScreenComponentColor, 0f, Origin, Scale, SpriteEffects.None, Depth);
			}
			else
			{
				Color color = _UpColor;
				Color color2 = _DownColor;
				if (base.IsDisabled)
				{
					// A disabled button without a disabled texture draws with its RGB halved and
					// alpha kept, so 200 becomes 100.
					color.R /= 2;
					color.G /= 2;
					color.B /= 2;
					color2.R /= 2;
					color2.G /= 2;
					color2.B /= 2;
				}
				switch (_BtnImgState)
				{
				case ButtonBase.OSButtonState.Up:
					if (_UpButtonTexture != null)
					{
						_Engine.DrawSpriteObject(Panel, _UpButtonTexture, Position, _TextureRect, color, 0f, Origin, Scale, SpriteEffects.None, Depth);
					}
					else if (_UpButtonTexture == null && _AccentImage != null)
					{
						// Without a state texture, the accent sprite is tinted with the state
						// color and drawn in its place.
						_AccentImage.ScreenComponentColor = color;
						_AccentImage.Draw();
					}
					if (_HighlightButtonTexture != null)
					{
						// The highlight sits 0.00001 above the button depth and uses
						// ScreenComponentColor, not the dimmed state color.
						_Engine.DrawSpriteObject(Panel, _HighlightButtonTexture, Position, _TextureRect, ScreenComponentColor, 0f, Origin, Scale, SpriteEffects.None, Depth + 1E-05f);
					}
					break;
				case ButtonBase.OSButtonState.Down:
					if (_DownButtonTexture != null)
					{
						_Engine.DrawSpriteObject(Panel, _DownButtonTexture, Position, _TextureRect, color2, 0f, Origin, Scale, SpriteEffects.None, Depth);
					}
					else if (_DownButtonTexture == null && _AccentImage != null)
					{
						_AccentImage.ScreenComponentColor = color2;
						_AccentImage.Draw();
					}
					// States other than Up and Down draw no background.
					break;
				}
			}
			_BorderImage?.Draw();
			if (_FillImage != null)
			{
				_FillImage.Draw();
			}
			if (!string.IsNullOrEmpty(_Button_Text) && _Font != null)
			{
				// Text sits 0.001 below the button depth.
				_Engine.DrawStringObject(Panel, _Font, _Button_Text, _Button_Text_Position, _Button_Text_Color, 0f, Vector2.Zero, _FontScale, SpriteEffects.None, Depth - 0.001f);
			}
			_Button_Icon?.Draw();
		}
	}
}
