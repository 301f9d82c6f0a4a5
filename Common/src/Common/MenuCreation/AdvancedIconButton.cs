/*
 * Extends IconButton with a row of small square option buttons pinned inside its right edge, each
 * with its own release callback. SetUpAdvancedIconButton must run first: it derives the option
 * size from the button height and builds the one bordered texture every option shares, and
 * AddOptionToOptions adds nothing until that texture exists. Layout places the options right to
 * left from the edge, narrows the space left for text by their widths and margins, and forces
 * left-aligned content. Depth, visibility, removal and disposal are forwarded from the host to
 * every option.
 */
using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.Component;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Common.Engine;

namespace Common.MenuCreation
{
	public class AdvancedIconButton : IconButton
	{
		private Color _OptionsUpColor;

		private Color _OptionsDownColor;

		private Texture2D _OptionTexture;

		private Vector4 _OptionsPadding;

		private int _OptionsMargin;

		private int _OptionsSize;

		/// <summary>
		/// Dispose sets this to null, and every member checks for null, so calls after disposal
		/// skip the options. Field initializers run before the base constructor, so the setters
		/// below already see an empty list if the base constructor assigns them.
		/// </summary>
		private List<IconButton> _Options = new List<IconButton>();

		public override float Depth
		{
			get
			{
				return base.Depth;
			}
			set
			{
				base.Depth = value;
				if (_Options != null)
				{
					foreach (IconButton option in _Options)
					{
						// Each time the host's depth changes, every option is placed a fixed
						// 0.0001 below it.
						option.Depth = Depth - 0.0001f;
					}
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
				if (_Options != null)
				{
					foreach (IconButton option in _Options)
					{
						option.Visible = Visible;
					}
				}
			}
		}

		public AdvancedIconButton(string id, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, Vector2 position, int width, int height, ButtonBase.ButtonType btntype = ButtonBase.ButtonType.Momentary, ButtonBase.OSButtonState startingstate = ButtonBase.OSButtonState.Up, string upTextureName = null, string downTextureName = null, string highlightTextureName = null, string disabledTextureName = null)
			: base(id, parentScreen, contentManager, panel, position, width, height, btntype, startingstate, upTextureName, downTextureName, highlightTextureName, disabledTextureName)
		{
		}

		public AdvancedIconButton(string id, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, Vector2 position, int width, int height, ButtonBase.OSButtonState startingstate, ButtonBase.ButtonType btntype, Texture2D upTexture, Texture2D downTexture, Texture2D highlightTexture, Texture2D disabledTexture)
			: base(id, parentScreen, contentManager, panel, position, width, height, startingstate, btntype, upTexture, downTexture, highlightTexture, disabledTexture)
		{
		}

		public AdvancedIconButton(string id, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, Vector2 position, int width, int height, ButtonBase.ButtonType btntype, ButtonBase.OSButtonState startingstate, string upTextureName, string downTextureName, string highlightTextureName, string disabledTextureName, Keys hotkey)
			: base(id, parentScreen, contentManager, panel, position, width, height, btntype, startingstate, upTextureName, downTextureName, highlightTextureName, disabledTextureName, hotkey)
		{
		}

		protected override float GetAvailableTextWidth()
		{
			float num = base.GetAvailableTextWidth();
			if (_Options != null && _Options.Any())
			{
				// Each option costs its width plus a margin on both sides. Two options of size 20
				// with margin 4 remove 2*20 + 4*2*2 = 56 from the text width.
				num -= (float)(_OptionsSize * _Options.Count);
				num -= (float)(_OptionsMargin * 2 * _Options.Count);
			}
			return num;
		}

		protected override void CalculateTextAndIconPositionSize()
		{
			// Left alignment keeps the text on the side away from the options.
			_ContentAlignment = ContentAlignment.LEFT;
			base.CalculateTextAndIconPositionSize();
			if (_Options != null)
			{
				int num = _Options.Count;
				foreach (IconButton option in _Options)
				{
					// num counts down from Count, so the first option lands furthest left. With X
					// 100, Width 200, option width 20, margin 4 and two options, the first sits at
					// 300 - 2*24 = 252 and the second at 276, ending 4 short of the right edge.
					// Every option sits one margin below the top.
					option.Position = new Vector2(Position.X + (float)Width - (float)(num * (_OptionsMargin + option.Width)), Position.Y + (float)_OptionsMargin);
					option.Depth = Depth - 0.0001f;
					num--;
				}
				_Button_Text = CalculateTextTruncation(_Button_Text);
			}
		}

		public void AddOptionToOptions(string id, string iconLocation, ButtonBase.ButtonEventDelegate onClickEvent)
		{
			AddOptionToOptions(id, iconLocation, 0f, onClickEvent);
		}

		public void AddOptionToOptions(string id, string iconLocation, float rotation, ButtonBase.ButtonEventDelegate onClickEvent)
		{
			// Without a texture from SetUpAdvancedIconButton the call is silently ignored, so that
			// setup must come first.
			if (_Options != null && _OptionTexture != null)
			{
                IconButton b = new IconButton(id, Parent, _ContentManager, Panel, Vector2.Zero, _OptionsSize, _OptionsSize, ButtonBase.OSButtonState.Up, ButtonBase.ButtonType.Momentary, _OptionTexture, _OptionTexture, _OptionTexture, _OptionTexture);
				// The host's icon color is read here, so the host's icon must already exist when
				// options are added.
				b.SetUpButton(iconLocation, string.Empty, Color.Transparent, _Button_Icon.ScreenComponentColor, 0f, 0, _OptionsPadding, rotation, ContentAlignment.CENTER, _OptionsUpColor, _OptionsDownColor, false, true);
				b.OnButtonReleased = onClickEvent;
				// This 0.001 offset lasts only until the Depth setter or
				// CalculateTextAndIconPositionSize reassigns the 0.0001 offset.
				b.Depth = Depth - 0.001f;
				_Options.Add(b);
				_NeedToCalculateTextPositionAndSize = true;
			}
		}

		public void SetUpAdvancedIconButton(Vector4 optionPadding, Color optionUpColor, Color optionDownColor, Color borderColor, Color fillColor, int optionsMargin)
		{
			_OptionsPadding = optionPadding;
			_OptionsUpColor = optionUpColor;
			_OptionsDownColor = optionDownColor;
			_OptionsMargin = optionsMargin;
			// Options are square and as tall as the button minus padding Y and W: Height 40 with Y
			// 5 and W 5 gives 30. At 10 or below no texture is built, and AddOptionToOptions then
			// adds nothing.
			_OptionsSize = (int)((float)Height - optionPadding.Y - optionPadding.W);
			if (_OptionsSize > 10)
			{
				_OptionTexture = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, _OptionsSize, _OptionsSize, 3, 1, borderColor, fillColor);
			}
		}

		public bool WasOptionPressed()
		{
			if (_Options != null)
			{
				foreach (IconButton option in _Options)
				{
					// Returns true as soon as any option reports ReleaseTrigger; which option
					// fired is not reported.
					if (option.ReleaseTrigger)
					{
						return true;
					}
				}
			}
			return false;
		}

		public override void Dispose()
		{
			// The shared option texture belongs to this button and is freed here, before the
			// options themselves.
			_OptionTexture?.Dispose();
			_OptionTexture = null;
			if (_Options != null)
			{
				foreach (IconButton option in _Options)
				{
					option.RemoveComponent();
					option.Dispose();
				}
				_Options = null;
			}
			base.Dispose();
		}

		public override void RemoveComponent()
		{
			// Options are removed along with the host, before the base removal runs.
			if (_Options != null)
			{
				foreach (IconButton option in _Options)
				{
					option.RemoveComponent();
				}
			}
			base.RemoveComponent();
		}
	}
}
