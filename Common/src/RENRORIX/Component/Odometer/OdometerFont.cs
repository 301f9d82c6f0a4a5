using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Common.Engine;

using RENRORIX.Component;
using RENRORIX.Contracts;

namespace RENRORIX.Component.Odometer
{
	#region OdometerFont Class
	public class OdometerFont
	{
		// Identifies the RENRORIXGame that this component belongs to.
		RENRORIXGameEngine _Engine;

		// The name of the font in the odometer.
		string _FontName;

		// The texture that contains all the digits.
		Texture2D _FontTexture;

		// The type of odometer being used, so we know what digits are required.
		Odometer.OdometerType _FontType;

		// The odometer sprite info.
		Rectangle _CurrencySymbolRect;
		Rectangle _DecimalRect;
		Rectangle _CommaRect;

		// The source rectangles of the digits.
		Rectangle[] _DigitRects;

		private IMCPContentMgr _ContentMgr;

		#region OdometerFont Constants

		public const string DefaultFont = "Bingo_Silver.xnb";

		#endregion

		// The number of frames per digit.
		public int FramesPerDigit {
			get { return _FramesPerDigit; }
		}

		// The number of frames per digit. 	Only valid if font is an animated font.
		int _FramesPerDigit = 1;

		/// <summary>
		/// retval is 0 on success and -1 when the engine is null or the font fails to load; callers
		/// must check it because the object is still created.
		/// </summary>
		public OdometerFont(RENRORIXGameEngine engine, IMCPContentMgr contentManager, IScreenComponent parentOdometer, string fontname, Odometer.OdometerType odotype, byte framesperdigit, out int retval)
		{
			_Engine = engine;
			_FontName = fontname;
			_FontType = odotype;

			if(_Engine != null) {
				_ContentMgr = contentManager;
			} else {
				retval = -1;
				return;
			}

			// If the font is an animated font, process the framesperdigit.
			if(odotype == Odometer.OdometerType.Animated) {
				// Animated fonts are clamped to 1..16 frames per digit; other types always use a
				// single frame.
				if(framesperdigit < 1)		framesperdigit = 1;
				if(framesperdigit > 16) 	framesperdigit = 16;
				_FramesPerDigit = framesperdigit;
			} else {
                _FramesPerDigit = 1;
            }

			// Get any additional initialization from the font.
			if (!LoadFont(parentOdometer, fontname)) {
				retval = -1;
				return;
			}
            
			retval = 0;
		}

		// Get the source rectangle of the digit and pass out the origin too.
		public bool GetDigitAndFrame(byte digit, byte framenumber, out Rectangle digitrect, out Texture2D srctexture) {
			// If digit is out of range.
			if(digit > 9 || framenumber >= _FramesPerDigit) {
				digitrect 	= Rectangle.Empty;
				srctexture 	= null;
				return false;
			}

			// Digits are stored frame-major per digit: index = digit * FramesPerDigit + frame, so
			// with 4 frames digit 3 frame 2 reads entry 14.
			digitrect 	= _DigitRects[digit * _FramesPerDigit + framenumber];
			srctexture 	= _FontTexture;

			return true;
		}

		// Get the source rectangle of the digit and pass out the origin too.
		public bool GetDigit(byte digit, out Rectangle digitrect, out Texture2D srctexture) {
			return GetDigitAndFrame(digit, 0, out digitrect, out srctexture);
		}

		public bool GetCurrencySymbol(out Rectangle digitrect, out Texture2D srctexture) {
			digitrect 	= _CurrencySymbolRect;
			srctexture 	= _FontTexture;

			return true;
		}

		public bool GetSeperator(out Rectangle digitrect, out Texture2D srctexture) {
			digitrect 	= _CommaRect;
			srctexture 	= _FontTexture;

			return true;
		}

		public bool GetDecimal(out Rectangle digitrect, out Texture2D srctexture) {
			digitrect 	= _DecimalRect;
			srctexture 	= _FontTexture;

			return true;
		}

		private bool InitStandardOdoRects() {
			if(_FontTexture == null) {
				return false;
			}

			// Since this all came off the same font texture, we know there's an equal division.
			int widthbreak  = _FontTexture.Width / 5;
			int heightbreak = _FontTexture.Height / 3;

			if(widthbreak == 0 || heightbreak == 0) return false;

			_DigitRects = new Rectangle[10];

			// The digits occupy the 2nd and 3rd rows.
			for(int j = 1; j < 3; ++j) {
				for(int i = 0; i < 5; ++i) {
					Rectangle rect;

					rect.X = i * widthbreak;
					rect.Y = j * heightbreak;
					rect.Width = widthbreak;
					rect.Height = heightbreak;

					// Row 1 holds digits 0-4 and row 2 holds 5-9, so (j - 1) * 5 + i maps cell (i,
					// j) to the digit value.
					_DigitRects[(j - 1) * 5 + i] = rect;
				}
			}

			// The top row carries the symbols: decimal in column 1, comma in column 2, and the
			// currency symbol spans columns 3 and 4.
			_CurrencySymbolRect.X 		= widthbreak * 3;
			_CurrencySymbolRect.Y 		= 0;
			_CurrencySymbolRect.Width 	= widthbreak * 2;
			_CurrencySymbolRect.Height	= heightbreak;

			_DecimalRect.X 				= widthbreak;
			_DecimalRect.Y 				= 0;
			// Decimal and comma use half a cell width, so with 100-pixel cells each is 50 pixels
			// wide, taken from the left half of its cell.
			_DecimalRect.Width 			= widthbreak / 2;
			_DecimalRect.Height 		= heightbreak;

			_CommaRect.X 				= widthbreak * 2;
			_CommaRect.Y 				= 0;
			_CommaRect.Width 			= widthbreak / 2;
			_CommaRect.Height 			= heightbreak;

			return true;
		}


		// Loads information about the font from the specified font.
		public bool LoadFont(IScreenComponent parentComponent, string fontname) 
		{
			//Handle exceptions for this method call
			bool result = false;

			try 
			{
                if (string.IsNullOrEmpty(fontname))
                {
                    fontname = DefaultFont;
                }

				// An already loaded texture is kept, so calling LoadFont again does not replace
				// it.
				if(_FontTexture == null)
				{
                    var texture = _ContentMgr.Load<Texture2DEnhanced>(parentComponent, fontname);
                    _FontTexture = texture.Texture2D;
				}

				// Set to the default font if we still haven't loaded it.
				if(_FontTexture == null) {
					// If the named font gave no texture, fall back to the default sheet before
					// building rectangles.
					_FontTexture = _ContentMgr.Load<Texture2D>(parentComponent, OdometerFont.DefaultFont);
				}
			} 
			catch (Exception ex) 
			{
				Console.WriteLine("Catching exception in OdometerFont() constructor while trying to load the font.\nException Message: {0}\n", ex.Message);
				return false;
			}


			switch(_FontType) {
				case Odometer.OdometerType.Wheel:
					result = InitStandardOdoRects();
					break;
				case Odometer.OdometerType.Flipper:
					result = InitStandardOdoRects();
					break;
				case Odometer.OdometerType.Spinner:
					result = InitStandardOdoRects();
					break;
				case Odometer.OdometerType.Animated:
					// Animated fonts never build digit rectangles here, so LoadFont returns false
					// and the constructor reports -1.
					result = false;
					break;
			}
			return result;
		}

		public void Dispose() {
			_FontTexture = null;
			_ContentMgr = null;
			_Engine = null;
		}
	}
	#endregion
}
