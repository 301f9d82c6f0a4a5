using System;
using log4net;

using RENRORIX.Contracts;
using RENRORIX.Component;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace RENRORIX 
{
	/// <summary>
	/// A button that loads its own font and textures, sizes its label to fit, and draws one texture
	/// set per state. The string DefaultTexture picks built-in assets, while null for a name means
	/// that asset is not loaded at all.
	/// </summary>
	public class OnScreenButton : ButtonBase
	{
		#region def_nos
		///<summary>This is the default object to use for textures when one is required
		///Using null causes NO texture to be used
		///</summary>
		public const String DefaultTexture = "!Default";

		/// <summary>
		/// Written to StatusCode by LoadContent and Draw. FAILEDLOAD, once set, blocks
		/// SUCCESSFULLOAD for the rest of that load.
		/// </summary>
		public enum StatusCodes
		{
			NULL = -1,
			CONTENTCHANGED,
			FAILEDLOAD,
			SUCCESSFULLOAD,
			DRAWING,

		}
		#endregion def_nos

		#region members

		///<summary>vector containing the position of the center of the font</summary>
		protected Vector2 _FontOrigin;

		///<summary>ScaleUI of the font</summary>
		protected Vector2 _TextScale = Vector2.One;

		///<summary>The font for the button</summary>
		protected SpriteFont _BtnFont;

		///<summary>The ScaleUI for the texture</summary>
		protected Vector2 _BtnTextureScale = Vector2.One;

		///<summary>The color of the BUTTON (not the text).</summary>
		protected Color _BtnColor;

		///<summary>The name of the font. NULL means no-font.</summary>
		protected String _FontName;

		///<summary>The button text. NULL is translated to an empty string.</summary>
		protected String _BtnText;

		///<summary>The graphics for the button's focus border</summary>
		protected Texture2D _FocusButtonTexture;

		#endregion members

		#region props
		/// <summary>
		/// Gets or sets the text ScaleUI;
		/// </summary>
		public float TextScale
		{
			get { return _TextScale.X; }
			// Text is always scaled uniformly; X and Y are kept equal so the label never
			// stretches.
			set { _TextScale.X = _TextScale.Y = value; }
		}

		/// <summary>
		/// Focus highlight.  Do not draw a highlight border around the button when focused.[DEFAULT]
		/// </summary>
		public bool FocusHighlight
		{
			get;
			set;
		}

		/// <summary>
		/// The button color; does not affect the text color, but does affect the buttons color.
		/// </summary>
		public Color ButtonColor
		{
			get { return _BtnColor; }
			set { _BtnColor = value; }
		}

		/// <summary>
		/// The text that the button displays; symantics documented in computed members.
		/// </summary>
		public virtual String Text
		{
			get { return _BtnText; }
			set
			{
				_BtnText = value;
				Vector2 fontMeasure = Vector2.Zero;
				if (_BtnText == null)
				{
					// A single space stands in for null so MeasureString always gets a string;
					// LoadContent later turns this back into an empty string.
					_BtnText = " "; //text can never be null, so this is a "empty" string
				}

				if (_BtnFont != null)
				{
					fontMeasure = _BtnFont.MeasureString(_BtnText);
				}

				// The origin is half the unscaled measure, so the label is centred on the draw
				// position whatever TextScale is applied later.
				_FontOrigin = fontMeasure / 2;

				if (_BtnFont != null)
				{
					// Fits the label inside 80% of the button on both axes, using whichever ratio
					// is smaller so neither side overflows. Example: a 200x50 button with text
					// measuring 100x20 gives 1.6 and 2.0, so the scale is 1.6. An empty font
					// measure yields a zero divisor and an infinite ratio.
					float n1 = (_WidthHeight.X * 0.8f) / _BtnFont.MeasureString(_BtnText).X;
					float n2 = (_WidthHeight.Y * 0.8f) / _BtnFont.MeasureString(_BtnText).Y;

					if (n2 > n1)
					{
						TextScale = n1;
					}
					else
						TextScale = n2;
				}
			}
		}

		///<summary>
		///Override the width property so that setting it also re-computes the ScaleUI vector to ensure that the texture is properly stretched over the new ScaleUI.
		///</summary>
		public override int Width
		{
			get
			{
				return base.Width;
			}
			set
			{
				base.Width = value;
				// Scale is derived from Width against _WidthHeight, so it must be recomputed every
				// time the size changes.
				CalculateScale();
			}
		}

		///<summary>Override the height property so that setting it also re-computes the ScaleUI vector to ensure that the texture is properly stretched over the new ScaleUI.
		///</summary>
		public override int Height
		{
			get
			{
				return base.Height;
			}
			set
			{
				base.Height = value;
				CalculateScale();
			}
		}

		

		protected string FocusTextureName
		{
			get;
			private set;
		}
		#endregion props

		#region CTOR

		/// <summary>
		/// Constructs a simple OSButton with only a parent, content manager, position, ScaleUI, text, colors, and texture folder.
		/// </summary>
		/// <param name="parentScreen"></param>
		/// <param name="contentManager"></param>
		/// <param name="position"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <param name="fontName"></param>
		/// <param name="btnText"></param>
		/// <param name="btnColor"></param>
		/// <param name="btnType"></param>
		public OnScreenButton(IGameScreen parentScreen,
			IMCPContentMgr contentManager,
			PanelScaler panel,
			Vector2 position,
			int width, int height,
			String fontname,
			String btntext,
			Color btnColor,
			ButtonBase.ButtonType btntype = ButtonBase.ButtonType.Momentary,
			ButtonBase.OSButtonState startingstate = ButtonBase.OSButtonState.Up,
			Keys hotkey = Keys.None
			)
			:
			base(null, parentScreen, contentManager, panel, position, 
			width, height,  btnColor,  btntype, startingstate,  null, 
			null,  null,  null,   hotkey, false)
		{
			_BtnColor = btnColor;
			_FontName = fontname;
			_BtnText = btntext;
			Depth = 0.5f;
			// Content has to load before the size fallback below, because a zero width or height
			// is filled in from the texture size during loading.
			LoadContent(); //ensures that a button loads its content when first constructed.

			// A zero size passed in means use the texture's own size. Setting it through the
			// property also reruns CalculateScale.
			if (width == 0) { Width = (int)_WidthHeight.X; }
			if (height == 0) { Height = (int)_WidthHeight.Y; }

			Visible = true;
		}




		public OnScreenButton(IGameScreen parentScreen,
			IMCPContentMgr contentManager,
			PanelScaler panel,
			Vector2 position,
			int width, int height,
			Color btnColor,
			ButtonBase.ButtonType btnType,
			ButtonBase.OSButtonState startingState,
			Keys hotkey,
			String upTextureName = DefaultTexture,
			String downTextureName = DefaultTexture,
			String highlightTextureName = DefaultTexture,
			String focusTextureName = DefaultTexture,
			String disabledTextureName = DefaultTexture,
			String fontName = DefaultTexture,
			String btnText = null)
			:
			base(null, parentScreen, contentManager, panel, position, width, height, btnColor,
			btnType, startingState, upTextureName, downTextureName, highlightTextureName, disabledTextureName, 
			hotkey, false
			)
		{
			_BtnColor = btnColor;
			_FontName = fontName;
			_BtnText = btnText;
			Depth = 0.5f; //Center is the DEFAULT depth for a GUI button
			// FocusTextureName has to be set before LoadContent, since the base constructor is not
			// given it.
			FocusTextureName = focusTextureName;
			LoadContent();

			if (width == 0) { Width = (int)_WidthHeight.X; }
			if (height == 0) { Height = (int)_WidthHeight.Y; }

			Visible = true;
		}

		#endregion CTOR

		#region methods

		/// <summary>
		/// Every name defaults to DefaultTexture, so any texture or font left out returns to the
		/// built-in one rather than keeping its current one.
		/// </summary>
		public virtual void ChangeTextures(String upTextureName = DefaultTexture, String downTextureName = DefaultTexture,
			String highlightTextureName = DefaultTexture, String focusTextureName = DefaultTexture, String disabledtextures = DefaultTexture, String fontName = DefaultTexture)
		{
			_FontName = fontName;
			UpTextureName = upTextureName;
			DownTextureName = downTextureName;
			HighlightTextureName = highlightTextureName;
			FocusTextureName = focusTextureName;
			DisabledTextureName = disabledtextures;
			LoadContent();
		}




		public override bool LoadContent()
		{
			// Each load starts from CONTENTCHANGED, so an earlier failure does not carry over into
			// this load.
			StatusCode = (int)StatusCodes.CONTENTCHANGED;

			// Without a content manager nothing loads, and Initialized is left as it was.
			if (_ContentManager == null) { return false; }

			try
			{
				//Load Font
				if (_FontName == DefaultTexture)
				{
					_BtnFont = _ContentManager.Load<SpriteFont>(this, "Open_Sans.xnb");
					
					if (_BtnFont == null) { StatusCode = (int)StatusCodes.FAILEDLOAD; }
				}
				else if (_FontName != null)
				{
					_BtnFont = _ContentManager.Load<SpriteFont>(this, _FontName);
					if (_BtnFont == null) { StatusCode = (int)StatusCodes.FAILEDLOAD; }
				}

				//Load down button texture
				if (DownTextureName == DefaultTexture)
				{
					_DownButtonTexture = _ContentManager.Load<Texture2D>(this, "Gray Button Depressed.xnb");
					if (_DownButtonTexture == null) { StatusCode = (int)StatusCodes.FAILEDLOAD; }
				}
				else if (DownTextureName != null)
				{
					_DownButtonTexture = _ContentManager.Load<Texture2D>(this, DownTextureName);
					if (_DownButtonTexture == null) { StatusCode = (int)StatusCodes.FAILEDLOAD; }
				}

				// Load up button texture
				if (UpTextureName == DefaultTexture)
				{
					_UpButtonTexture = _ContentManager.Load<Texture2D>(this, "Gray Button.xnb");
					if (_UpButtonTexture == null) { StatusCode = (int)StatusCodes.FAILEDLOAD; }
				}
				else if (UpTextureName != null)
				{
					_UpButtonTexture = _ContentManager.Load<Texture2D>(this, UpTextureName);
					if (_UpButtonTexture == null) { StatusCode = (int)StatusCodes.FAILEDLOAD; }
				}

				//Load highlight texture
				if (HighlightTextureName == DefaultTexture)
				{
					_HighlightButtonTexture = _ContentManager.Load<Texture2D>(this, "Button Highlight.xnb");
					if (_HighlightButtonTexture == null) { StatusCode = (int)StatusCodes.FAILEDLOAD; }
				}
				else if (HighlightTextureName != null)
				{
					_HighlightButtonTexture = _ContentManager.Load<Texture2D>(this, HighlightTextureName);
					if (_HighlightButtonTexture == null) { StatusCode = (int)StatusCodes.FAILEDLOAD; }
				}

				// load disabled button texture
				if (DisabledTextureName == DefaultTexture)
				{
					_DisabledButtonTexture = _ContentManager.Load<Texture2D>(this, "Gray Button.xnb");
					if (_DisabledButtonTexture == null) { StatusCode = (int)StatusCodes.FAILEDLOAD; }
				}
				else if (DisabledTextureName != null)
				{
					_DisabledButtonTexture = _ContentManager.Load<Texture2D>(this, DisabledTextureName);
					if (_DisabledButtonTexture == null) { StatusCode = (int)StatusCodes.FAILEDLOAD; }
				}

				if (FocusTextureName == DefaultTexture)
				{
					_FocusButtonTexture = _ContentManager.Load<Texture2D>(this, "Button Focus.xnb");
					if (_FocusButtonTexture == null) { StatusCode = (int)StatusCodes.FAILEDLOAD; }
				}
				else if (FocusTextureName != null)
				{
					_FocusButtonTexture = _ContentManager.Load<Texture2D>(this, FocusTextureName);
					if (_FocusButtonTexture == null) { StatusCode = (int)StatusCodes.FAILEDLOAD; }
				}

				// Check whether the content manager failed to load
				// none of our requested content.
				if (StatusCode != (int)StatusCodes.FAILEDLOAD)
				{
					StatusCode = (int)StatusCodes.SUCCESSFULLOAD;
				}


				//Compute the ScaleUI BEFORE the text scale so that the size is ready for these calculations
				if (_WidthHeight.X == 0)
				{
					if (_UpButtonTexture != null)
						_WidthHeight.X = _UpButtonTexture.Width;
					else if (_DownButtonTexture != null)
						_WidthHeight.X = _DownButtonTexture.Width;
				}
				if (_WidthHeight.Y == 0)
				{
					if (_UpButtonTexture != null)
						_WidthHeight.Y = _UpButtonTexture.Height;
					else if (_DownButtonTexture != null)
						_WidthHeight.Y = _DownButtonTexture.Height;
				}


				Vector2 tempMeasureVec = Vector2.Zero;
				if (_BtnText == null)
				{
					_BtnText = " "; //text can never be null, so this is a "empty" string
				}

				if (_BtnFont != null)
				{
					tempMeasureVec = _BtnFont.MeasureString(_BtnText);
				}

				_FontOrigin = tempMeasureVec / 2;

				if (_BtnFont != null)
				{
					float n1 = (_WidthHeight.X * 0.8f) / _BtnFont.MeasureString(_BtnText).X;
					float n2 = (_WidthHeight.Y * 0.8f) / _BtnFont.MeasureString(_BtnText).Y;

					if (n2 > n1)
					{
						TextScale = n1;
					}
					else
						TextScale = n2;
				}

				// The placeholder space is replaced through the Text setter, which measures again
				// and rescales for the empty label.
				if (_BtnText == " ") //ie empty string
				{
					Text = String.Empty;
				}

				if (_UpButtonTexture != null)
				{
					if (_UpButtonTexture.Width > 0 && _UpButtonTexture.Height > 0)
					{
						if (_WidthHeight.X == 0) //ie if _Width and _Height where not set
							_WidthHeight.X = _UpButtonTexture.Width;
						if (_WidthHeight.Y == 0)
							_WidthHeight.Y = _UpButtonTexture.Height;

						// This is integer division if _WidthHeight and the texture sizes are whole
						// numbers, so a 300 button over a 128 texture gives 2, not 2.34.
						_BtnTextureScale = new Vector2(_WidthHeight.X / _UpButtonTexture.Width, _WidthHeight.Y / _UpButtonTexture.Height);
						_TextureRect = new Rectangle(0, 0, _UpButtonTexture.Width, _UpButtonTexture.Height);
					}
					else
					{
						// A zero-sized texture gets an empty source rectangle, so the Origin below
						// becomes zero.
						_BtnTextureScale = Vector2.One;
						_TextureRect = Rectangle.Empty;
					}
				}
				else if (_DownButtonTexture != null)
				{
					if (_DownButtonTexture.Width > 0 && _DownButtonTexture.Height > 0)
					{
						if (_WidthHeight.X == 0)
							_WidthHeight.X = _DownButtonTexture.Width;
						if (_WidthHeight.Y == 0)
							_WidthHeight.Y = _DownButtonTexture.Height;

						_BtnTextureScale = new Vector2(_WidthHeight.X / _DownButtonTexture.Width, _WidthHeight.Y / _DownButtonTexture.Height);
						_TextureRect = new Rectangle(0, 0, _DownButtonTexture.Width, _DownButtonTexture.Height);
					}
					else
					{
						_BtnTextureScale = Vector2.One;
						_TextureRect = Rectangle.Empty;
					}
				}
				else
				{
					// With no texture at all, the rectangle still takes the button size so Origin
					// and hit size stay meaningful.
					_BtnTextureScale = Vector2.One;
					_TextureRect = new Rectangle(0, 0, (int)_WidthHeight.X, (int)_WidthHeight.Y);
				}

				//since origin is used during drawing its in this function too
				Origin = new Vector2(_TextureRect.Width / 2.0f, _TextureRect.Height / 2.0f);


				CalculateScale();
				Initialized = true;
				return true;
			}
			catch (Exception ex)
			{
				// Any load exception marks the button uninitialized and returns false instead of
				// throwing to the caller.
				System.Console.WriteLine("Catching unknown exception: {0} in {1}::{2}()\n", ex.Message, "OnScreenButton", "LoadContent");
				Initialized = false;
				return false;
			}
		}

		public override void Draw()
		{
			if (!Visible) { return; } //components don't get to draw when they're invisible.

			// Layer depth is capped so that adding the offsets below (up to 3e-5) stays near 1.
			float UseDepth = Math.Min(0.99997f, Depth); //layer depth needs strictly less 1 so we're defaulting to 0.99997.
			if (StatusCode == (int)StatusCodes.SUCCESSFULLOAD) { StatusCode = (int)StatusCodes.DRAWING; }
			Color tempBtnColor = _BtnColor;
			// The screen tint multiplies each channel of the button colour. White is skipped
			// because it would leave the colour unchanged.
			if (ScreenComponentColor != Color.White)
			{
				tempBtnColor.R = (byte)(tempBtnColor.R * (ScreenComponentColor.R / 255f));
				tempBtnColor.G = (byte)(tempBtnColor.G * (ScreenComponentColor.G / 255f));
				tempBtnColor.B = (byte)(tempBtnColor.B * (ScreenComponentColor.B / 255f));
				tempBtnColor.A = (byte)(tempBtnColor.A * (ScreenComponentColor.A / 255f));
			}
			// The sprites are drawn at their centre origin, so the position is moved by the scaled
			// half-size to keep Position as the top-left corner.
			Vector2 displayPosition = Position + (Origin * Scale * _BtnTextureScale);

			// The disabled texture takes the place of every other layer: there is no focus,
			// highlight or pressed scaling in this case.
			if (IsDisabled && _DisabledButtonTexture != null) // I don't show focus for disabled buttons.
			{
				_Engine.DrawSpriteObject(Panel, //predefined spritebatch variable
					_DisabledButtonTexture, //texture
					displayPosition, // position
					_TextureRect,// rectangle selects whole texture
					ScreenComponentColor, //localization color
					0, //rotation
					Origin,  //origin in terms of texture
					Scale * _BtnTextureScale, //scale to "draw smaller" the internal texture
					SpriteEffects.None, //no hz or vt mirroring)
					UseDepth + 3e-5f, //layer depth
					null, //shader (uses defualt)
					clip: false,
					saveGraphicsState: false,
					featherScreenEdge: true);


				if (_BtnFont != null && _BtnText != null)
				{
					_Engine.DrawStringObject(Panel, //predefined spritebatch variable
						_BtnFont, //spritefont
						_BtnText, //string of text we want to draw
						displayPosition, //position in 2D screen space to draw the text at
						ScreenComponentColor, //localization color
						Rotation, //rotation
						_FontOrigin, //origin is the middle of the text
						_TextScale * Scale, //scale in the spriteBatch function determines how large the texture is drawn
						SpriteEffects.None,
						UseDepth + 1e-5f, //depth of the text is only slightly deeper than that of the button
						null, //shader (uses defualt)
						false, true);
				}
			}
			else
			{
				// When there is no disabled texture, the normal state art is drawn with its colour
				// halved. Alpha is left alone.
				if (IsDisabled)
				{
					// Darken the color when drawing
					tempBtnColor.R /= 2;
					tempBtnColor.G /= 2;
					tempBtnColor.B /= 2;
				}
				// Toggle buttons are drawn by their latched image state. While pressed, the label
				// shrinks to 90% and the highlight is hidden.
				if (BtnType == ButtonType.Toggle)
				{
					switch (_BtnImgState)
					{
						case OSButtonState.Down:
							Vector2 transVec = Vector2.One;
							// A pressed toggle shrinks its label to 90%, which gives press
							// feedback without a separate texture.
							if (IsPressed)
							{
								transVec = new Vector2(0.9f, 0.9f);
							}

							if (FocusHighlight && _FocusButtonTexture != null)
							{
								// The focus border is drawn 10% larger and at the greatest depth
								// offset, so it shows around the button's edge.
								_Engine.DrawSpriteObject(Panel, //predefined spritebatch variable
									_FocusButtonTexture, //texture
									displayPosition, // position
									_TextureRect,// rectangle selects whole texture
									tempBtnColor, //localization color
									Rotation, //rotation
									Origin,  //origin in terms of texture
									Scale * _BtnTextureScale * 1.1f, //scale to "draw smaller" the internal texture
									SpriteEffects.None, //no hz or vt mirroring)
									UseDepth + 3e-5f, //layer depth
									null, //shader (uses defualt)
									clip: false,
									saveGraphicsState: false,
									featherScreenEdge: true);
							}

							if (_DownButtonTexture != null)
							{
								_Engine.DrawSpriteObject(Panel, //predefined spritebatch variable
									_DownButtonTexture, //texture
									displayPosition, // position
									_TextureRect,// rectangle selects whole texture
									tempBtnColor, //localization color
									Rotation, //rotation
									Origin,  //origin in terms of texture
									Scale * _BtnTextureScale, //scale to "draw smaller" the internal texture
									SpriteEffects.None, //no hz or vt mirroring)
									UseDepth + 2e-5f, //layer depth
									null, //shader (uses defualt)
									clip: false,
									saveGraphicsState: false,
									featherScreenEdge: true);
							}

							if (_BtnFont != null && _BtnText != null)
							{
								_Engine.DrawStringObject(Panel, //predefined spritebatch variable
									_BtnFont, //spritefont
									_BtnText, //string of text we want to draw
									displayPosition, //position in 2D screen space to draw the text at
									ScreenComponentColor, //localization color
									Rotation, //rotation
									_FontOrigin, //origin is the middle of the text
									_TextScale * transVec * Scale, //scale in the spriteBatch function determines how large the texture is drawn
									SpriteEffects.None, //no mirroring
									UseDepth + 1e-5f, //depth of the text is only slightly deeper than that of the button
									null, //shader (uses defualt)
									false, true);
							}

							//highlight only while not pressed
							if (!IsPressed && _HighlightButtonTexture != null)
							{
								_Engine.DrawSpriteObject(Panel, 
									_HighlightButtonTexture,
									displayPosition,
									_TextureRect,
									ScreenComponentColor, //localization color
									Rotation, //rotation
									Origin,
									Scale * _BtnTextureScale,
									SpriteEffects.None, //no hz or vt mirroring)
									UseDepth, //highlight appears straight on top
									null, //shader (uses defualt)
									clip: false,
									saveGraphicsState: false,
									featherScreenEdge: true);
							}
							return;


						// Each case ends with return, so nothing further is drawn after a state
						// has been handled.
						case OSButtonState.Up: //so that up doesn't fall through to down

							if (FocusHighlight && _FocusButtonTexture != null)
							{
								_Engine.DrawSpriteObject(Panel, //predefined spritebatch variable
									_FocusButtonTexture, //texture
									displayPosition, // position
									_TextureRect,// rectangle selects whole texture
									Color.White, //no localization tint (white colors given do not change the texture color)
									Rotation, //rotation
									Origin,  //origin in terms of texture
									Scale * _BtnTextureScale * 1.1f, //scale to "draw smaller" the internal texture
									SpriteEffects.None, //no hz or vt mirroring)
									UseDepth + 3e-5f, //layer depth
									null, //shader (uses defualt)
									clip: false,
									saveGraphicsState: false,
									featherScreenEdge: true);
							}
							
							if (_UpButtonTexture != null)
							{
								_Engine.DrawSpriteObject(Panel, //predefined spritebatch variable
									_UpButtonTexture, //texture
									displayPosition, // position
									_TextureRect,// rectangle selects whole texture
									tempBtnColor, //localization color
									Rotation, //rotation
									Origin,  //origin in terms of texture
									Scale * _BtnTextureScale, //scale to "draw smaller" the internal texture
									SpriteEffects.None, //no hz or vt mirroring)
									UseDepth + 2e-5f, //layer depth
									null, //shader (uses defualt)
									clip: false,
									saveGraphicsState: false,
									featherScreenEdge: true);
							}

							if (_BtnFont != null && _BtnText != null)
							{
								_Engine.DrawStringObject(Panel, //predefined spritebatch variable
									_BtnFont, //spritefont
									_BtnText, //string of text we want to draw
									displayPosition, //position in 2D screen space to draw the text at
									ScreenComponentColor, //localization color
									Rotation, //rotation
									_FontOrigin, //origin is the middle of the text
									_TextScale * Scale, //scale in the spriteBatch function determines how large the texture is drawn
									SpriteEffects.None, //no mirroring
									UseDepth + 1e-5f, //depth of the text is only slightly deeper than that of the button
									null, //shader (uses defualt)
									false, true);
							}


							//Highlight if in up mode and the button is not pressed
							if (!IsPressed && _HighlightButtonTexture != null)
							{
								_Engine.DrawSpriteObject(Panel, 
									_HighlightButtonTexture,
									displayPosition,
									_TextureRect,
									ScreenComponentColor, //localization color
									Rotation, //rotation
									Origin,
									Scale * _BtnTextureScale,
									SpriteEffects.None, //no hz or vt mirroring)
									UseDepth, //highlight appears straight on top
									null, //shader (uses defualt)
									clip: false,
									saveGraphicsState: false,
									featherScreenEdge: true);
							}
							return;

						default:
							break; //image status switch
					} 
				}
				else
				{ //other button type
					switch (_BtnImgState)
					{
						case OSButtonState.Up: //so that up doesn't fall through to down

							if (FocusHighlight && _FocusButtonTexture != null)
							{
								_Engine.DrawSpriteObject(Panel, //predefined spritebatch variable
									_FocusButtonTexture, //texture
									displayPosition, // position
									_TextureRect,// rectangle selects whole texture
									Color.White, //no localization tint (white colors given do not change the texture color)
									Rotation, //rotation
									Origin,  //origin in terms of texture
									Scale * _BtnTextureScale * 1.1f, //scale to "draw smaller" the internal texture
									SpriteEffects.None, //no hz or vt mirroring)
									UseDepth + 3e-5f, //layer depth
									null, //shader (uses defualt)
									clip: false,
									saveGraphicsState: false,
									featherScreenEdge: true);
							}
							
							if (_UpButtonTexture != null)
							{
								_Engine.DrawSpriteObject(Panel, //predefined spritebatch variable
									_UpButtonTexture, //texture
									displayPosition, // position
									_TextureRect,// rectangle selects whole texture
									tempBtnColor, //localization color
									Rotation, //rotation
									Origin,  //origin in terms of texture
									Scale * _BtnTextureScale, //scale to "draw smaller" the internal texture
									SpriteEffects.None, //no hz or vt mirroring)
									UseDepth + 2e-5f, //layer depth
									null, //shader (uses defualt)
									clip: false,
									saveGraphicsState: false,
									featherScreenEdge: true);
							}

							if (_BtnFont != null && _BtnText != null)
							{
								_Engine.DrawStringObject(Panel, //predefined spritebatch variable
									_BtnFont, //spritefont
									_BtnText, //string of text we want to draw
									displayPosition, //position in 2D screen space to draw the text at
									ScreenComponentColor, //localization color
									Rotation, //rotation
									_FontOrigin, //origin is the middle of the text
									_TextScale * Scale, //scale in the spriteBatch function determines how large the texture is drawn
									SpriteEffects.None, //no mirroring
									UseDepth + 1e-5f, //depth of the text is only slightly deeper than that of the button
									null, //shader (uses defualt)
									false, true);
							}



							//highlighting is always done in up mode when the highlight texture is available
							if (_HighlightButtonTexture != null)
							{
								_Engine.DrawSpriteObject(Panel, //predefined spritebatch variable
									_HighlightButtonTexture, //texture
									displayPosition, // position
									_TextureRect,// rectangle selects whole texture
									ScreenComponentColor, //localization color
									Rotation, //rotation
									Origin,  //origin in terms of texture
									Scale * _BtnTextureScale, //scale to "draw smaller" the internal texture
									SpriteEffects.None, //no hz or vt mirroring)
									UseDepth, //highlight appears straight on top
									null, //shader (uses defualt)
									clip: false,
									saveGraphicsState: false,
									featherScreenEdge: true);
							}
							return;

						// A pushed normal button shows the down texture with its label at 95% and
						// no highlight.
						case OSButtonState.Down:
							if (FocusHighlight && _FocusButtonTexture != null)
							{
								_Engine.DrawSpriteObject(Panel, //predefined spritebatch variable
									_FocusButtonTexture, //texture
									displayPosition, // position
									_TextureRect,// rectangle selects whole texture
									ScreenComponentColor, //localization color
									Rotation, //rotation
									Origin,  //origin in terms of texture
									Scale * _BtnTextureScale * 1.1f, //scale to "draw smaller" the internal texture
									SpriteEffects.None, //no hz or vt mirroring)
									UseDepth + 3e-5f, //layer depth
									null, //shader (uses defualt)
									clip: false,
									saveGraphicsState: false,
									featherScreenEdge: true);
							}
							
							if (_DownButtonTexture != null)
							{
								_Engine.DrawSpriteObject(Panel, //predefined spritebatch variable
									_DownButtonTexture, //texture
									displayPosition, // position
									_TextureRect,// rectangle selects whole texture
									tempBtnColor, //localization color
									Rotation, //rotation
									Origin,  //origin in terms of texture
									Scale * _BtnTextureScale, //scale to "draw smaller" the internal texture
									SpriteEffects.None, //no hz or vt mirroring)
									UseDepth + 2e-5f, //layer depth
									null, //shader (uses defualt)
									clip: false,
									saveGraphicsState: false,
									featherScreenEdge: true);
							}
							if (_BtnFont != null && _BtnText != null)
							{
								_Engine.DrawStringObject(Panel, //predefined spritebatch variable
									_BtnFont, //spritefont
									_BtnText, //string of text we want to draw
									displayPosition, //position in 2D screen space to draw the text at
									ScreenComponentColor, //localization color
									Rotation, //rotation
									_FontOrigin, //origin is the middle of the text
									_TextScale * 0.95f * Scale, //scale in the spriteBatch function determines how large the texture is drawn
									SpriteEffects.None, //no mirroring
									UseDepth + 1e-5f, //depth of the text is only slightly deeper than that of the button
									null, //shader (uses defualt)
									false, true);
							}
							//never highlite when in down state
							break;

						default:
							break;

					}//image set switch;

				} //button type

			} //Not disabled
		}//draw

		#endregion methods

		#region helper methods
		/// <summary>
		/// Scale is the wanted size divided by the base size in _WidthHeight. Example: Width 150
		/// over a base of 100 gives 1.5. A zero base keeps the current scale instead of dividing by
		/// zero.
		/// </summary>
		protected void CalculateScale()
		{
			float _ScaleX = Scale.X;
			float _ScaleY = Scale.Y;
			if (_WidthHeight.X != 0)
			{
				_ScaleX = Width / _WidthHeight.X;
			}
			if (_WidthHeight.Y != 0)
			{
				_ScaleY = Height / _WidthHeight.Y;
			}

			Scale = new Vector2(_ScaleX, _ScaleY);

		}
		#endregion helper methods
		}
}
