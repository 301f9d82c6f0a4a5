using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

using RENRORIX.ContentItem;
using static RENRORIX.ContentItem.TextComponent;
using RENRORIX.Contracts;

using Android.Graphics;
using Android.Text;
using log4net;

namespace CommonAndroid.Component
{
	/// <summary>
	/// Lays text out inside a fixed width and height, then renders it into a white-on-alpha pixel
	/// mask. Call Start once, on one worker thread; wait on DoneEvent before reading BitMapPixels
	/// and the final size.
	/// </summary>
	public class AndroidTextScaler : IDisposable
	{
		/// <summary>
		/// Inclusive character range of one paragraph within the tab-expanded text.
		/// </summary>
		private class TextScalerParagraph
		{
			public readonly int _StartPosition;
			public readonly int _EndPosition;

			public TextScalerParagraph(int startPosition, int endPosition)
			{
				_StartPosition = startPosition;
				_EndPosition = endPosition;
			}
		}

		/// <summary>
		/// Zero in _MaxCharsOnAFullLine means no line has been broken yet, so the measuring
		/// shortcut stays off.
		/// </summary>
		private const int NoFullLinesYet = 0;
		/// <summary>
		/// Characters measured beyond the longest full line so far before the whole paragraph is
		/// measured. For example, a longest line of 40 means only 55 characters are measured first.
		/// </summary>
		private const int LetterSizeAdjustment = 15;
		private const string ELLIPSIS = "...";

		private readonly int _Width;
		private readonly float _FloatWidth;
		private readonly int _Height;
		protected bool _WrapText;
		protected bool _AutoShrink;
		protected int _MaxCharsOnAFullLine;
		protected int[] _BitmapPixels;
		protected bool _isDisplosed;
		/// <summary>
		/// Set while Start runs so that Dispose is deferred rather than freeing the paint
		/// mid-layout.
		/// </summary>
		protected bool _Processing = false;
		protected bool _DisposeAfterProcessing = false;

		private int _FinalBitMapWidth;
		private int _FinalBitMapHeight;

		protected Paint _FontPaint;
		private readonly string _OriginalText;
		private string _OriginalTextFormatted;

		private readonly CenterMode _TextCenterMode;

		private readonly ILog _Log;
		public int FinalBitmapWidth { get { return _FinalBitMapWidth; } }
		public int FinalBitmapHeight { get { return _FinalBitMapHeight; } }

		public int[] BitMapPixels { get { return _BitmapPixels; } }

		public System.Threading.AutoResetEvent DoneEvent { get { return _DoneEvent; } }
		protected object LockObject = new object();
		protected System.Threading.AutoResetEvent _DoneEvent = new System.Threading.AutoResetEvent(false);
		protected List<RENRORIX.ContentItem.TextComponent.TextLine> DisplayStrings = new List<RENRORIX.ContentItem.TextComponent.TextLine>();
		private readonly List<TextScalerParagraph> _ParagraphList = new List<TextScalerParagraph>();

		private bool _SizeRTtoContent;
		private bool _OneLineOnly;

		static public char[] NEWLINE = {'\n'};

		public AndroidTextScaler(ILog log, string textLine, CenterMode centerMode, int width, int height, bool wrapText, Paint fontPaint, bool autoShrink, bool sizeTargetToContent = false, bool oneLineOnly = false)
		{
			_Log = log;
			_TextCenterMode = centerMode;
			_Width = width;
			_FloatWidth = width;
			_Height = height;
			_WrapText = wrapText;
			// The paint is copied because TextSize is changed in place while shrinking, and the
			// caller's paint must keep its size.
			_FontPaint = CloneFontPaint(fontPaint);
			_AutoShrink = autoShrink;
			_OriginalText = textLine;
			_SizeRTtoContent = sizeTargetToContent;
			_OneLineOnly = oneLineOnly;
		}

		public void Start()
		{
			try
			{
				lock (LockObject)
				{
					// Once disposed, DoneEvent is null and nothing is signalled, so a waiter must
					// not rely on it after Dispose.
					if (_isDisplosed)
						return;

					_Processing = true;
				}


				// Each tab becomes eight spaces before layout, so every index below refers to the
				// expanded text.
				_OriginalTextFormatted = Regex.Replace(_OriginalText, "[\t]", "        ");

				DetermineParagraphs();

				CalcText();

				DrawComponent();
			}
			catch (Exception e)
			{
				if (_Log != null)
					_Log.Error("AndroidTextScaler Exception while drawing text.", e);
			}
			finally
			{
				lock (LockObject)
				{
					_Processing = false;

					if (_DisposeAfterProcessing)
					{
						// A Dispose that arrived during processing is completed here, and
						// DoneEvent is then never set for this run.
						Dispose();
					}
					else if (_DoneEvent != null)
					{
						_DoneEvent.Set();
					}
				}
			}
		}
		private Paint CloneFontPaint(Paint toCopy)
		{
			Paint toReturn = null;

			if (toCopy != null)
			{
				toReturn = new Paint();

				toReturn.Alpha = toCopy.Alpha;
				toReturn.AntiAlias = toCopy.AntiAlias;
				toReturn.Color = toCopy.Color;
				toReturn.SubpixelText = toCopy.SubpixelText;
				toReturn.SetTypeface(toCopy.Typeface);
				toReturn.TextSize = toCopy.TextSize;
			}

			return toReturn;
		}

		private void CalcText()
		{
			// Clear the buffters
			ClearMultilineStrings();

			// If there's text to parse
			if (_OriginalTextFormatted.Length > 0)
			{
				// Split our string element into multiple lines and assign
				// them to an array of strings so we can process them
				// individually
				try
				{
				    // Wrapping happens unless the caller asked for one line without wrapping; in
				    // that case the whole text becomes a single line however wide it is.
				    if (!_OneLineOnly || _WrapText)
				        WrapWord();
				    else
				    {
				        TextLine stringBuilder = new TextLine();
				        stringBuilder.textString = _OriginalTextFormatted;
				        stringBuilder.dimensions = new Vector2(_FontPaint.MeasureText(stringBuilder.textString), 0);
				        DisplayStrings.Add(stringBuilder);
				    }
				}
				catch (System.Exception e)
				{
					if (_Log != null)
						_Log.Warn(string.Format("Error measuring text(\"{0}\".", _OriginalTextFormatted), e);

					// On a measuring failure no lines are shown, rather than a partial set.
					ClearMultilineStrings();
				}
			}
		}

		public void ClearMultilineStrings()
		{
			if (_isDisplosed)
				return;

			DisplayStrings.Clear();
		}

		private void DetermineParagraphs()
		{
			if (!_OneLineOnly)
			{
				try
				{
					int startPos = 0;
					int nextPos = 0;
					int startHardReturnPos;

					//first, split the paragraph by CrLf
					while (startPos < _OriginalTextFormatted.Length)
					{
						startHardReturnPos = NextEndOfParagraph(startPos);
						if (startHardReturnPos == -1)
						{
							// The last paragraph has no newline, so it runs to the final
							// character.
							startHardReturnPos = _OriginalTextFormatted.Length - 1;
							nextPos = _OriginalTextFormatted.Length;
						}
						else
						{
							// Only '\n' is searched for, yet the next paragraph starts after
							// Environment.NewLine.Length characters, which is 1 on Android.
							nextPos = startHardReturnPos + Environment.NewLine.Length;
							if (startPos != startHardReturnPos)
								startHardReturnPos--;
						}

						// An empty paragraph gives an end before its start and is skipped here.
						if (startHardReturnPos >= startPos)
							_ParagraphList.Add(new TextScalerParagraph(startPos, startHardReturnPos));

						if (_DisposeAfterProcessing)
							return;

						startPos = nextPos;
					}

					if (_AutoShrink && _ParagraphList.Count > 0)
					{
						ShrinkToFitParagraphs();
					}
				}
				catch (Exception e)
				{
					if (_Log != null)
						_Log.Error("DetermineParagraphs. exception", e);
				}
			}
			else
			{
				_ParagraphList.Add(new TextScalerParagraph(0, _OriginalTextFormatted.Length - 1));
			}
		}

		private int NextEndOfParagraph(int pos)
		{
			return _OriginalTextFormatted.IndexOfAny(NEWLINE, pos);
		}

		private void ShrinkToFitParagraphs()
		{
			// Shrinks until the hard paragraphs alone fit vertically, stopping at size 5. This
			// runs before wrapping, which may add further lines.
			float textHeight = _FontPaint.FontSpacing * _ParagraphList.Count;

			while ((textHeight > _Height) && (_FontPaint.TextSize > 5))
			{
				_FontPaint.TextSize -= 1;
				textHeight = _FontPaint.FontSpacing * _ParagraphList.Count;
			}
		}

		// Wrap the words
		public void WrapWord()
		{
			if (_isDisplosed)
				return;

			try
			{
				// Now that we've broken down the paragraph into multiple lines, take each
				// of those lines and chop them into display strings that fit the min/max
				// or fixed width we have been given.
				_MaxCharsOnAFullLine = 0;

				foreach (TextScalerParagraph paragraph in _ParagraphList)
				{
					AddParagraph(paragraph._StartPosition, paragraph._EndPosition);

					if (_DisposeAfterProcessing)
						return;
				}
			}
			catch (Exception e)
			{
				if (_Log != null)
					_Log.Error("WrapWord. exception", e);
			}
		}

		private void AddParagraph(int pos, int endOfParagraph)
		{
			do
			{
				try
				{
					bool added2Strings;

					// When the rest of the paragraph fits, CharactersFittingOnLine has already
					// added the line itself and reports that through added2Strings.
					int charsThatFitOnLine = CharactersFittingOnLine(pos, endOfParagraph, out added2Strings);

					if (!added2Strings)
					{
						// Only a line that stops short of the paragraph end is moved back to a
						// word break.
						if (charsThatFitOnLine <= endOfParagraph - pos)
						{
							charsThatFitOnLine = BreakLine(pos, charsThatFitOnLine);
						}

						TextLine stringBuilder = new TextLine();
						stringBuilder.textString = _OriginalTextFormatted.Substring(pos, charsThatFitOnLine);
						stringBuilder.dimensions = new Vector2(_FontPaint.MeasureText(stringBuilder.textString), 0);

						DisplayStrings.Add(stringBuilder);
					}

					pos += charsThatFitOnLine;

					// Skips one whitespace character at the break, so the next line doesn't start
					// with the space that was split on.
					if (pos < endOfParagraph && char.IsWhiteSpace(_OriginalTextFormatted[pos]))
						++pos;
				}
				catch (Exception e)
				{
					if (_Log != null)
						_Log.Error("WrapText: AddLine2Strings", e);
					break;
				}
			}
			while (endOfParagraph >= pos);
		}

		private int CharactersFittingOnLine(int pos, int endOfParagraph, out bool added2Strings)
		{
			added2Strings = false;
			int screenCharsLeft = endOfParagraph - pos + 1;

			int maxCharsToMeasure = screenCharsLeft;
			int ndxMaxChar = endOfParagraph;

			float totalLineWidth;

			// A lone newline character gives an empty line of width 0.
			if (endOfParagraph == pos && NextEndOfParagraph(pos) == pos)
			{
				maxCharsToMeasure = 0;
				totalLineWidth = 0;
			}
			else if (_MaxCharsOnAFullLine != 0 && screenCharsLeft > _MaxCharsOnAFullLine + LetterSizeAdjustment)
			{
				// try to optomize the return time by eliminating the text after nLetterSizeAdjustment past our current longest full line
				maxCharsToMeasure = _MaxCharsOnAFullLine + LetterSizeAdjustment;

				ndxMaxChar = pos + maxCharsToMeasure - 1;

				// If even the shortened prefix fits, the whole remainder is measured, because it
				// may still fit on one line.
				totalLineWidth = LineWidth(pos, ndxMaxChar);

				// if we cannot fit all the letters, return the endOfParagraph, otherwise continue processing
				if (totalLineWidth <= _FloatWidth)
				{
					ndxMaxChar = endOfParagraph;

					maxCharsToMeasure = screenCharsLeft;

					totalLineWidth = LineWidth(pos, ndxMaxChar);
				}
			}
			else
				totalLineWidth = LineWidth(pos, ndxMaxChar);


			if (totalLineWidth <= _FloatWidth)
			{
				added2Strings = true;

				TextLine stringBuilder = new TextLine();
				if (maxCharsToMeasure > 0)
					stringBuilder.textString = _OriginalTextFormatted.Substring(pos, screenCharsLeft);
				else
					stringBuilder.textString = string.Empty;

				stringBuilder.dimensions = new Vector2(totalLineWidth, 0);

				DisplayStrings.Add(stringBuilder);

				return screenCharsLeft;
			}


			// Estimates the fitting count from average character width. For example, width 200, 50
			// characters measuring 400 gives 25.
			float charsToSkip = _FloatWidth * maxCharsToMeasure / totalLineWidth;
			int endOfText = pos + (int)charsToSkip;

			float strWidth = LineWidth(pos, endOfText);

			if (strWidth > _FloatWidth)
			{
				int origEndOfText = endOfText;

				// Overflow.
				float excessWidth = 0;

				// Coarse step: drops characters until the removed tail covers the overflow.
				while ((endOfText > pos) && (((strWidth - excessWidth) > _FloatWidth)))
				{
					// Not enough room yet at end of text, so reduce text length by 1 character.
					--endOfText;
					excessWidth = LineWidth(endOfText, origEndOfText);
				};

				strWidth = LineWidth(pos, endOfText);
			}
			else
			{
				int origEndOfText = endOfText;

				float extraWidth = 0;

				// Coarse step: adds characters while the extra still leaves room.
				while ((endOfText <= endOfParagraph) && (((strWidth + extraWidth) < _FloatWidth)))
				{
					// Not enough room yet at end of text, so increase text length by 1 character.
					++endOfText;
					extraWidth = LineWidth(origEndOfText, endOfText);
				}

				strWidth = LineWidth(pos, endOfText);
			}

			if (strWidth > _FloatWidth)
			{
				// Fine step: the end is an inclusive index, and the loop trims until the prefix
				// fits.
				while ((endOfText > pos) && (strWidth > _FloatWidth))
				{
					--endOfText;
					strWidth = LineWidth(pos, endOfText);
				}
			}
			else
			{
				int prevEndOfText = endOfText;

				while ((endOfText <= endOfParagraph) && (strWidth < _FloatWidth))
				{
					prevEndOfText = endOfText;
					++endOfText;

					strWidth = LineWidth(pos, endOfText);
				}

				// Keeps the last end that still fit, because the loop stops one character past it.
				endOfText = prevEndOfText;
			}

			// The end index is inclusive, so one is added to get the count.
			int charsThatFitOnLine = endOfText - pos + 1;

			// we want to know the longest LINE and this will only update if the maxCharsThatWillFit is longer than
			// our previous longest full line
			if (_MaxCharsOnAFullLine < charsThatFitOnLine)
				_MaxCharsOnAFullLine = charsThatFitOnLine;

			return charsThatFitOnLine;
		}

		private float LineWidth(int pos, int endOfParagraph)
		{
			// MeasureText takes an exclusive end, hence the + 1.
			return _FontPaint.MeasureText(_OriginalTextFormatted, pos, endOfParagraph + 1);
		}

		private int BreakLine(int startPosition, int maxLineCharacters)
		{
		    int startOfEnd = maxLineCharacters;
			// Searches back from the character just past the fitted count for whitespace. The
			// returned count excludes that whitespace.
			for (; (startOfEnd >= 0) && !char.IsWhiteSpace(_OriginalTextFormatted[startPosition + startOfEnd]); --startOfEnd) {}

		    if (startOfEnd < 0)
		        return maxLineCharacters;

		    return startOfEnd;
		}

		protected void DrawComponent()
		{
			int ndxLastVisibleLine;

		    Vector2 offset;
		    CenterMode textCenterMode = CalculateTextLines(out offset, out ndxLastVisibleLine);

			if (_DisposeAfterProcessing)
				return;
				
			DrawCanvas(textCenterMode, offset, ndxLastVisibleLine);
		}

		private CenterMode CalculateTextLines(out Vector2 offset, out int ndxLastVisibleLine)
		{
			var centerMode = _TextCenterMode;

			float displayHeight = _Height;

		    offset = Vector2.Zero;
			float textHeight = _FontPaint.FontSpacing * DisplayStrings.Count;

		    float originalFontSize = _FontPaint.TextSize;

			if ((_AutoShrink) && (textHeight > 0))
			{
				if (textHeight > displayHeight)
				{
					// Scales the size by the height ratio, but moves only 70% of the way there,
					// since rewrapping at a smaller size changes the line count.
					float newtextSize = displayHeight * _FontPaint.TextSize / textHeight;
					float diffFont = (_FontPaint.TextSize - newtextSize) * 0.7f;

					_FontPaint.TextSize = _FontPaint.TextSize - diffFont;

					// refresh the size of the string prior to checking the size
					CalcText();

					// recalculate based to new width
					textHeight = _FontPaint.FontSpacing * DisplayStrings.Count;
					// A second, 60% step is taken only when the first step moved more than 10
					// points.
					if (Math.Abs(originalFontSize - _FontPaint.TextSize) > 10)
					{
						newtextSize = displayHeight * _FontPaint.TextSize / textHeight;
						diffFont = (_FontPaint.TextSize - newtextSize) * 0.6f;

						_FontPaint.TextSize = _FontPaint.TextSize - diffFont;

						// refresh the size of the string prior to checking the size
						CalcText();

						// recalculate based to new width
						textHeight = _FontPaint.FontSpacing * DisplayStrings.Count;
					}

					if (textHeight > displayHeight)
					{
						while ((textHeight > displayHeight) && (_FontPaint.TextSize > 5))
						{
							// Steps down by 2 until the text fits, stopping near size 5, so the
							// text can still overflow.
							_FontPaint.TextSize -= 2;

							// refresh the size of the string prior to checking the size
							CalcText();

							// recalculate based to new width
							textHeight = _FontPaint.FontSpacing * DisplayStrings.Count;
						}
					}
					else
					{
						float prevFontSize = _FontPaint.TextSize;

						// Grows by 2 until the text overflows, then goes back to the last size
						// before the overflow.
						while (textHeight < displayHeight)
						{
							prevFontSize = _FontPaint.TextSize;

							_FontPaint.TextSize += 2;

							// refresh the size of the string prior to checking the size
							CalcText();

							// recalculate based to new width
							textHeight = _FontPaint.FontSpacing * DisplayStrings.Count;
						}

						_FontPaint.TextSize = prevFontSize;

						// refresh the size of the string prior to checking the size
						CalcText();

						// recalculate based to new width
						textHeight = _FontPaint.FontSpacing * DisplayStrings.Count;
					}
				}


				// With auto-shrink, every line is drawn even if the text still overflows.
				ndxLastVisibleLine = DisplayStrings.Count - 1;
			}
			else
			{
				ndxLastVisibleLine = GetLastVisibleLine(textHeight);

				if (textHeight > _Height)
				{
					TextLine lastLine = DisplayStrings[ndxLastVisibleLine];

					if (ndxLastVisibleLine != DisplayStrings.Count - 1)
					{
						// Marks that text was cut, by ending the last visible line with an
						// ellipsis.
						lastLine.textString = AppendEllipsis(lastLine.textString);

						textHeight = _FontPaint.FontSpacing * (ndxLastVisibleLine + 1);
					}
				}
			}

			// Finds where we need to draw our string using the previously determined text height
			// as well as the text alignment.
			offset = FindVerticalOffset(offset, textHeight, _TextCenterMode);

			return centerMode;
		}

		private int GetLastVisibleLine(float textHeight)
		{
			int ndxLastVisibleLine = DisplayStrings.Count - 1;

			if ((textHeight > _Height) && (_Height > 1) && (_FontPaint.FontSpacing > 1.0f))
			{
				float displayHeight = _Height;

				if (DisplayStrings.Count <= 1 || displayHeight < _FontPaint.FontSpacing)
					ndxLastVisibleLine = 0;
				else
					ndxLastVisibleLine = ((int)(displayHeight / _FontPaint.FontSpacing)) - 1;

				if (ndxLastVisibleLine >= DisplayStrings.Count)
					ndxLastVisibleLine = DisplayStrings.Count - 1;
			}

			return ndxLastVisibleLine;
		}

		private void DrawCanvas(CenterMode textCenterMode, Vector2 offset, int ndxLastVisibleLine)
		{
			lock (LockObject)
			{
				if (_isDisplosed)
					return;

				int canvasWidth = _Width;
				int canvasHeight = _Height;

				if (_SizeRTtoContent)
				{
					// Canvas width starts at 1 and grows to the widest measured line.
					canvasWidth = 1;

					foreach (TextLine line in DisplayStrings)
					{
						if (line.dimensions.X > canvasWidth)
						{
							canvasWidth = (int)line.dimensions.X;
						}
					}

					canvasHeight = _Height;

					if (DisplayStrings.Count > 1)
					{
						canvasHeight = GetNecessaryRTHeight(offset, DisplayStrings.Count);
					}
					else if (DisplayStrings.Count == 1)
					{
						// One line gives exactly the spacing as height; none leaves _Height.
						canvasHeight = (int)_FontPaint.FontSpacing;
					}
				}

				if (canvasWidth < 1)
					canvasWidth = 1;

				if (canvasHeight < 1)
					canvasHeight = 1;

				_FinalBitMapWidth = canvasWidth;
				_FinalBitMapHeight = canvasHeight;

				Bitmap bitmap = Bitmap.CreateBitmap(_FinalBitMapWidth, _FinalBitMapHeight, Bitmap.Config.Argb8888);
				Canvas canvas = new global::Android.Graphics.Canvas(bitmap);
				try
				{
					// We're going to draw the entire string of characters onto the canvas

					canvas.DrawColor(global::Android.Graphics.Color.Transparent, PorterDuff.Mode.Clear);

					DrawStringsOnCanvas(textCenterMode, canvas, offset, ndxLastVisibleLine);

					// Allocates an array of pixels and assigns it to the XColor array pixel we passed in earlier
					_BitmapPixels = new int[_FinalBitMapWidth * _FinalBitMapHeight];

					bitmap.GetPixels(_BitmapPixels, 0, _FinalBitMapWidth, 0, 0, _FinalBitMapWidth, _FinalBitMapHeight);

					if (_BitmapPixels != null)
						ConvertToAlphaMask(_FinalBitMapHeight, _FinalBitMapWidth, _BitmapPixels);
				}
				catch (Exception)
				{
					return;
				}
				finally
				{
					canvas = null;
					bitmap = null;
				}
			}
		}

		private void DrawStringsOnCanvas(CenterMode textCenterMode, Canvas canvas, Vector2 offset, int ndxLastVisibleLine)
		{
			// We'll use this to count when we've reached a visible line
			int lineCount = 0;

			// We want the center of the font string to be at the origin of where we draw
			// so we need to adjust for the ascent (descent is passed the baseline and the ascent
			// is more in line with where the text is actually printed).
			float fontAscent = _FontPaint.Ascent();
			// Ascent is negative, so subtracting it moves the baseline down to where the top
			// line's glyphs start at offset.Y.
			offset.Y -= fontAscent;

		    foreach (TextLine line in DisplayStrings.ToArray())
			{
				// If we're within the given Y axis display area, draw it.
				if (lineCount <= ndxLastVisibleLine)
				{
					float lineWidth = line.dimensions.X;
					offset.X = FindHorizontalOffset(lineWidth, textCenterMode);

					if (line.textString.Length > 0)
						canvas.DrawText(line.textString, offset.X, offset.Y, _FontPaint);
					
					offset.Y += _FontPaint.FontSpacing;
				}
				else
				{
					// We've drawn all we can draw at this point
					break;
				}

				++lineCount;
			}
		}

        private int GetNecessaryRTHeight(Vector2 offset, int lines)
        {
            // We want the center of the font string to be at the origin of where we draw
            // so we need to adjust for the ascent (descent is passed the baseline and the ascent
            // is more in line with where the text is actually printed).
            float fontAscent = _FontPaint.Ascent();
            offset.Y -= fontAscent;
            offset.Y += lines * _FontPaint.FontSpacing;

            return (int)offset.Y;
        }

		private string AppendEllipsis(string text)
		{
			string returnText = GetEllipsisAdded(text, text.Length + ELLIPSIS.Length);

			float measuredWidth = _FontPaint.MeasureText(returnText);
			// If we have more lines than we can use, go through and finish out our existing
			// lines by appending a "...".
			if (measuredWidth > _FloatWidth)
			{
				// When the ellipsis makes the line too wide, the cut point is taken from the
				// characters that fit the full width.
				int charsThatFit = _FontPaint.BreakText(text, true, _FloatWidth, null);
				returnText = GetEllipsisAdded(text, charsThatFit);
			}

			return returnText;
		}

		private string GetEllipsisAdded(string text, int maxLength)
		{
			string returnText;
			int charsThatFit;
			if (text.Length + ELLIPSIS.Length <= maxLength)
				charsThatFit = text.Length;
			else if (maxLength <= ELLIPSIS.Length)
				charsThatFit = 0;
			else
				charsThatFit = maxLength - ELLIPSIS.Length;

			// Trailing spaces and punctuation are dropped so the ellipsis doesn't follow e.g.
			// "word, ".
			while (charsThatFit > 0 && (Char.IsWhiteSpace(text[charsThatFit - 1]) || Char.IsPunctuation(text[charsThatFit - 1])))
				--charsThatFit;

			if (charsThatFit > 0)
				returnText = text.Substring(0, charsThatFit) + ELLIPSIS;
			else
				returnText = ELLIPSIS;
			return returnText;
		}

		// Finds the X axis origin given the type of centering we need and the stringMeasure.Width 
		// of the line being drawn.
		float FindHorizontalOffset(float lineWidth, CenterMode centerMode)
		{
			float x = 0;
			// The horizontal position comes from the second word of CenterMode: TOP gives the
			// left, CENTER the middle and BOTTOM the right. A canvas sized to content always
			// starts at 0.
			if (!_SizeRTtoContent)
			{
				switch (centerMode)
				{
					case CenterMode.LEFT_TOP:
						x = 0;
						break;

					case CenterMode.LEFT_CENTER:
						x = (_Width - lineWidth) / 2;
						break;

					case CenterMode.LEFT_BOTTOM:
						x = _Width - lineWidth;
						break;

					case CenterMode.CENTER_TOP:
						x = 0;
						break;

					case CenterMode.CENTER_CENTER:
						x = (_Width - lineWidth) / 2;
						break;

					case CenterMode.CENTER_BOTTOM:
						x = _Width - lineWidth;
						break;

					case CenterMode.RIGHT_TOP:
						x = 0;
						break;

					case CenterMode.RIGHT_CENTER:
						x = (_Width - lineWidth) / 2;
						break;

					case CenterMode.RIGHT_BOTTOM:
						x = _Width - lineWidth;
						break;
				}
			}

			return x;
		}

		// Finds the offset of the first line to be drawn on the Y axis, based on the 
		// given textHeight of all the entire string, the height alotted and how we want it aligned.
		private Vector2 FindVerticalOffset(Vector2 offset, float textHeight, CenterMode centerMode)
		{
			offset.Y = 0;
			// The vertical position comes from the first word of CenterMode: LEFT gives the top,
			// CENTER the middle and RIGHT the bottom.
			if (!_SizeRTtoContent)
			{
				switch (centerMode)
				{
					case CenterMode.LEFT_TOP:
						offset.Y = 0;
						break;

					case CenterMode.LEFT_CENTER:
						offset.Y = 0;
						break;

					case CenterMode.LEFT_BOTTOM:
						offset.Y = 0;
						break;

					case CenterMode.CENTER_TOP:
						offset.Y = (_Height - textHeight) / 2;
						break;

					case CenterMode.CENTER_CENTER:
						offset.Y = (_Height - textHeight) / 2;
						break;

					case CenterMode.CENTER_BOTTOM:
						offset.Y = (_Height - textHeight) / 2;
						break;

					case CenterMode.RIGHT_TOP:
						offset.Y = _Height - textHeight;
						break;

					case CenterMode.RIGHT_CENTER:
						offset.Y = _Height - textHeight;
						break;

					case CenterMode.RIGHT_BOTTOM:
						offset.Y = _Height - textHeight;
						break;
				}
			}
			return offset;
		}

		private void ConvertToAlphaMask(int pixelHeight, int pixelWidth, int[] pixels)
		{
			int pixelTotal = pixelWidth * pixelHeight;
			for (int z = 0; z < pixelTotal; z++)
			{
				// Keep the pixel's alpha and make its colour white (user will be
				// able to adjust via a multiply transformation)

				var pixel = (uint)pixels[z];

				// Forces RGB to white and keeps alpha, so a tint can be applied later by
				// multiplying.
				pixels[z] = (int)(pixel | 0xFFFFFF);
			}
		}


		public void Dispose()
		{
			// Pixels are released even when the dispose is deferred.
			_BitmapPixels = null;

			lock (LockObject)
			{
				if (_Processing)
				{
					_DisposeAfterProcessing = true;

					return;
				}

				_isDisplosed = true;

				if (_FontPaint != null)
				{
					_FontPaint.Dispose();
					_FontPaint = null;
				}

				if (_DoneEvent != null)
				{
					_DoneEvent.Dispose();
					_DoneEvent = null;
				}
			}
		}
	}
}
