/*
 * Rasterises single characters with Android's Paint and Canvas into XNA textures and caches them
 * per character in static state shared by all callers. IntializeFontAndSizing derives a font
 * height from the available vertical space and builds the paint once. Both
 * CleanupFontsAndTypeFaces and CleanUpTextures have to run before a size change takes effect,
 * because the font is locked after initialisation and cached textures keep their old size.
 * GetTexturesForString returns one texture per character plus the summed width, which callers use
 * to centre a line.
 */
using Android.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SystemConfig.Credits
{
    using RENRORIX;

    public static class TextHelper
    {
        #region Member Variables

        /// <summary>
        /// Pixel height of every character texture, also used as the paint's text size.
        /// </summary>
        public static int FontHeight
        {
            get;
            private set;
        }

        private static Paint _FontPaint;
        private static Typeface _Font;

        /// <summary>
        /// Keyed by the character as passed in, before upper-casing, so 'a' and 'A' get separate
        /// textures of the same glyph.
        /// </summary>
        private static Dictionary<char, Texture2D> _CharacterDictionary = new Dictionary<char, Texture2D>();
        private static bool _Initialized = false;

        #endregion

        #region Public Methods
        /// <summary>
        /// Ignored while already initialised. The space left after the gaps is split evenly: 3
        /// lines in 300 pixels with 10-pixel gaps give (300 - 20) / 3 = 93.
        /// </summary>
        public static void IntializeFontAndSizing(int _numLines, int _verticalPlayFieldSpace, int _verticalLineGap)
        {
            if (!_Initialized)
            {
                FontHeight = (_verticalPlayFieldSpace - (_verticalLineGap * (_numLines - 1))) / _numLines;
                _Font = Typeface.Create(Typeface.SansSerif, TypefaceStyle.Normal);
                
                // Failover, should use the clean regular create but plaftorms differ sometimes.
                if (_Font == null)
                {
                    _Font = Typeface.Create(Typeface.Default, TypefaceStyle.Normal);
                }

                // Setup font.
                _FontPaint = new Paint();
                _FontPaint.AntiAlias = true;
                _FontPaint.SubpixelText = true;
                _FontPaint.Color = Android.Graphics.Color.Black;
                _FontPaint.TextSize = FontHeight;
                _FontPaint.SetTypeface(_Font);

                _Initialized = true;
            }
        }
        /// <summary>
        /// Disposes the Android font objects and clears the flag, so the next
        /// IntializeFontAndSizing recomputes the height.
        /// </summary>
        public static void CleanupFontsAndTypeFaces()
        {
            if (_Font != null)
            {
                _Font.Dispose();
            }
            _Font = null;

            if (_FontPaint != null)
            {
                _FontPaint.Dispose();
            }
            _FontPaint = null;

            _Initialized = false;
        }

        
        /// <summary>
        /// Returns the cached texture, or creates and caches one; a cached null is dropped and
        /// retried. Returns null when the engine is null or no texture can be made, for example
        /// before the font is initialised.
        /// </summary>
        public static Texture2D GetTextureForChar(char character, RENRORIXGameEngine _Engine)
        {
            Texture2D texture = null;

            if (_Engine != null)
            {
                if (_CharacterDictionary.ContainsKey(character) && _CharacterDictionary[character] == null)
                {
                    _CharacterDictionary.Remove(character);
                }

                if (!_CharacterDictionary.ContainsKey(character))
                {
                    Texture2D newTexture = CreateTextureForChar(_Engine, character);
                    if (newTexture != null)
                    {
                        _CharacterDictionary.Add(character, newTexture);
                    }
                }

                if (_CharacterDictionary.ContainsKey(character))
                {
                    texture = _CharacterDictionary[character];
                }
            }

            return texture;
        }

        /// <summary>
        /// Disposes every cached texture and empties the cache. CreditsScreen disposes the glyph
        /// images that show these textures before calling this.
        /// </summary>
        public static void CleanUpTextures()
        {
            // Clean out textures we created. 
            foreach (char c in _CharacterDictionary.Keys)
            {
                Texture2D tex = _CharacterDictionary[c];
                tex.Dispose();
            }
            _CharacterDictionary.Clear();
        }
        #endregion

        #region Public static Methods

        /// <summary>
        /// Width is the sum of the character texture widths. A null or empty string gives a null
        /// list and width 0.
        /// </summary>
        public static List<Texture2D> GetTexturesForString(RENRORIXGameEngine engine, string s, out int widthOfCombinedTextures)
        {
            widthOfCombinedTextures = 0;
            List<Texture2D> returnVal = null;

            if (!string.IsNullOrEmpty(s))
            {
                returnVal = new List<Texture2D>();
                for (int i = 0; i < s.Length; ++i)
                {
                    Texture2D characterTexture = GetTextureForChar(s[i], engine);
                    returnVal.Add(characterTexture);

                    widthOfCombinedTextures += characterTexture.Width;
                }
            }

            return returnVal;
        }
        #endregion

        #region Private static Methods

        /// <summary>
        /// Upper-cases the character, measures it for the texture width (truncated to whole pixels)
        /// and draws it with the baseline at -Ascent. Android reports ascent as negative, so the
        /// tops of the tallest glyphs land at row 0. The packed ARGB ints read back are reordered
        /// before upload.
        /// </summary>
        private static Texture2D CreateTextureForChar(RENRORIXGameEngine _Engine, char c)
        {
            Texture2D returnVal = null;

            // Some fonts won't display lower case well.
            c = Char.ToUpper(c);

            // Only if we have the right font.
            if (_FontPaint != null && _Engine != null)
            {
                // Get the spacing. Used to help achieve the blend.

                int spacing = 0;
                int width = (int)_FontPaint.MeasureText(c.ToString()) + spacing;
                int height = FontHeight;
                
                // Create our texture.
                returnVal = new Texture2D(_Engine.GraphicsDevice, width, height, false, SurfaceFormat.Color);

                // Colour and shadow are set on every call because the paint is shared static
                // state.
                _FontPaint.Color = Android.Graphics.Color.Black;
                _FontPaint.SetShadowLayer(0, 0, 0, _FontPaint.Color);

                // Create our data array.
                Bitmap tempPixels = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
                Canvas tempCanvas = new Canvas(tempPixels);
                int[] pixels = new int[(width * height)];
                
                tempCanvas.DrawText(c.ToString(), spacing / 2, -_FontPaint.Ascent(), _FontPaint);
                
                tempPixels.GetPixels(pixels, 0, width, 0, 0, width, height);
                ConvertToABGR(height, width, pixels);

                // Apply the data to the texture.
                returnVal.SetData(pixels);
            }

            return returnVal;
        }

        /// <summary>
        /// Moves red and blue into XNA's packed Color order, alpha-blue-green-red from the high
        /// byte, and keeps alpha as it was. Each colour channel passes through (c * 255) &gt;&gt;
        /// 8, so 255 becomes 254 and 1 becomes 0. Example: opaque red 0xFFFF0000 becomes
        /// 0xFF0000FE.
        /// </summary>
        private static void ConvertToABGR(int pixelHeight, int pixelWidth, int[] pixels)
        {
            int totalPixelCount = pixelWidth * pixelHeight;

            for (int i = 0; i < totalPixelCount; i++)
            {
                uint packedValue = (uint)pixels[i];
                uint alphaMask = packedValue & 0xFF000000;
                uint alphaValue = 0xFF;
                uint outPixel;

                // We need to convert from argb to abgr in order to bind to resource views (directX texture handles).
                uint green = ((packedValue & 0x0000ff00) * alphaValue & 0x00ff0000) >> 8;
                uint red = (packedValue & 0x00ff0000) * alphaValue >> 24;
                uint blue = ((packedValue & 0x000000ff) * alphaValue & 0x0000ff00) << 8;
                // This line keeps the original transparency we put on since Microsoft only supports pre-aplha textures for graphic assets, NOT FOR TEXTURE2D class...  
                outPixel = alphaMask | (green | blue | red);

                // Assign this to the array.
                pixels[i] = (int)outPixel;
            }
        }
        #endregion
    }
}
