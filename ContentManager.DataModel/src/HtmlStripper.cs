/*
 * Converts an HTML string to plain text through a fixed sequence of regex passes in Process, each
 * switched by a boolean property on the instance. Line breaks, tabs and spaces are normalized
 * first, then head, script and style blocks are dropped, selected opening tags become carriage
 * returns or tabs, every remaining tag is stripped, and character references are decoded by
 * SpecialCharactersProcessed against a static entity table. A last stage turns newlines into
 * carriage returns and shrinks runs of them and of tabs. Settings are per instance, while the
 * entity table and the numeric-reference regex are static and built once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Class which handles removing Html Markup from a string
	/// </summary>
	public class HtmlStripper
	{
		/// <summary>
		/// These seven flags default to off; the flags whose backing fields are declared after the
		/// properties default to on, so a new instance strips tabs, spaces, br, p, div and entities
		/// but keeps head, script and style content.
		/// </summary>
		private bool _removeLineBreaks = false;
		private bool _removeHead = false;
		private bool _removeScripts = false;
		private bool _removeStyles = false;
		private bool _processTableCells = false;
		private bool _processLi = false;
		private bool _processTableRows = false;
		/// <summary>
		/// Matches decimal references only, such as "&amp;#169;", capturing the digits as "code";
		/// hexadecimal forms like "&amp;#xA9;" are not matched here.
		/// </summary>
		readonly static Regex SpecialCharacterMatcher = new Regex("&#(?<code>\\d+);", RegexOptions.Multiline);
		/// <summary>
		/// Maps entity names, without the surrounding "&amp;" and ";", to their replacement text;
		/// filled once by the static constructor and only read afterwards.
		/// </summary>
		readonly static Dictionary<string, string> _specialCharacters;

		/// <summary>
		/// Flag to indicate if the line breaks should be removed from the html output 
		/// </summary>
		public bool RemoveLineBreaks
		{
			get
			{
				return _removeLineBreaks;
			}
			set
			{
				_removeLineBreaks = value;
			}
		}

		/// <summary>
		/// Flag to indicate if the TAb characters should be removed from the output
		/// </summary>
		public bool RemoveTabs
		{
			// Backed by a field declared further down, which starts as true.
			get
			{
				return _removeTabs;
			}
			set
			{
				_removeTabs = value;
			}
		}

		/// <summary>
		/// Flag to indicate that repeating spaces should be reduced to single spaces
		/// </summary>
		public bool RemoveRepeatingSpaces
		{
			get
			{
				return _removeRepeatingSpaces;
			}
			set
			{
				_removeRepeatingSpaces = value;
			}
		}

		/// <summary>
		/// Flag to indicate if the head section of the html should be removed from the output
		/// </summary>
		public bool RemoveHead
		{
			get
			{
				return _removeHead;
			}
			set
			{
				_removeHead = value;
			}
		}

		/// <summary>
		/// Flag to indicate if the script sections should be removed from the html source
		/// </summary>
		public bool RemoveScripts
		{
			get
			{
				return _removeScripts;
			}
			set
			{
				_removeScripts = value;
			}
		}

		/// <summary>
		/// Flag which indicates if any styles should be removed from the output
		/// </summary>
		public bool RemoveStyles
		{
			get
			{
				return _removeStyles;
			}
			set
			{
				_removeStyles = value;
			}
		}

		/// <summary>
		/// Flag to indicate if table cells should be replaced with tabs in the output
		/// </summary>
		public bool ProcessTableCells
		{
			get
			{
				return _processTableCells;
			}
			set
			{
				_processTableCells = value;
			}
		}

		/// <summary>
		/// Flag which indicates if the markup should be replaced
		/// </summary>
		public bool ProcessBr
		{
			get
			{
				return _processBr;
			}
			set
			{
				_processBr = value;
			}
		}

		/// <summary>
		/// Flag to indicate if <li> should have a carriage return inserted
		/// </summary>
		public bool ProcessLi
		{
			get
			{
				return _processLi;
			}
			set
			{
				_processLi = value;
			}
		}

		/// <summary>
		/// Flag to indicate if <p> should be replaced by a carriage return
		/// </summary>
		public bool ProcessParagraph
		{
			get
			{
				return _processParagraph;
			}
			set
			{
				_processParagraph = value;
			}
		}

		/// <summary>
		/// Flag to indicate if the <tr> elements should be replaced by carriage return
		/// </summary>
		public bool ProcessTableRows
		{
			get
			{
				return _processTableRows;
			}
			set
			{
				_processTableRows = value;
			}
		}

		/// <summary>
		/// Flag to indicate if the div's should be replaced with a carriage return
		/// </summary>
		public bool ProcessDiv
		{
			get
			{
				return _processDiv;
			}
			set
			{
				_processDiv = value;
			}
		}

		/// <summary>
		/// Flag to indicate that special characters should be processed
		/// </summary>
		public bool ProcessSpecialCharacters
		{
			get
			{
				return _processSpecialCharacters;
			}
			set
			{
				_processSpecialCharacters = value;
			}
		}

		/// <summary>
		/// Flag to indicate if extra line breaks should be removed
		/// </summary>
		public bool RemoveExtraLineBreaks
		{
			get
			{
				return _removeExtraLineBreaks;
			}
			set
			{
				_removeExtraLineBreaks = value;
			}
		}

		private bool _removeTabs = true;
		private bool _removeRepeatingSpaces = true;
		private bool _processBr = true;
		private bool _processParagraph = true;
		private bool _processDiv = true;
		private bool _processSpecialCharacters = true;
		private bool _removeExtraLineBreaks = true;

		/// <summary>
		/// Runs once, before the type is first used. Dictionary.Add throws on a repeated key, so
		/// adding an existing name here would make the type fail to initialize.
		/// </summary>
		static HtmlStripper()
		{
			_specialCharacters = new Dictionary<string, string>();
			_specialCharacters.Add( "nbsp", " " );
			_specialCharacters.Add( "amp", "&" );
			_specialCharacters.Add( "quot", "\"" );
			_specialCharacters.Add( "bull", "•" );
			_specialCharacters.Add( "frasl", "/" );
			_specialCharacters.Add( "lt", "<" );
			_specialCharacters.Add( "gt", ">" );
			_specialCharacters.Add( "copy", "©" );
			_specialCharacters.Add( "reg", "®" );
			// From here on, values are built from integer code points; every one listed is below
			// 0x10000, so each entry yields a single char.
			_specialCharacters.Add( "ndash", (char.ConvertFromUtf32( 150 )) );
			_specialCharacters.Add( "mdash", (char.ConvertFromUtf32( 160 )) );
			_specialCharacters.Add( "iexcl", (char.ConvertFromUtf32( 161 )) );
			_specialCharacters.Add( "cent", (char.ConvertFromUtf32( 162 )) );
			_specialCharacters.Add( "pound", (char.ConvertFromUtf32( 163 )) );
			_specialCharacters.Add( "curren", (char.ConvertFromUtf32( 164 )) );
			_specialCharacters.Add( "yen", (char.ConvertFromUtf32( 165 )) );
			_specialCharacters.Add( "brvbar", (char.ConvertFromUtf32( 166 )) );
			_specialCharacters.Add( "brkbar", (char.ConvertFromUtf32( 166 )) );
			_specialCharacters.Add( "sect", (char.ConvertFromUtf32( 167 )) );
			_specialCharacters.Add( "uml", (char.ConvertFromUtf32( 168 )) );
			_specialCharacters.Add( "die", (char.ConvertFromUtf32( 168 )) );
			_specialCharacters.Add( "ordf", (char.ConvertFromUtf32( 170 )) );
			_specialCharacters.Add( "laquo", (char.ConvertFromUtf32( 171 )) );
			_specialCharacters.Add( "not", (char.ConvertFromUtf32( 172 )) );
			_specialCharacters.Add( "shy", (char.ConvertFromUtf32( 173 )) );
			_specialCharacters.Add( "macr", (char.ConvertFromUtf32( 175 )) );
			_specialCharacters.Add( "hibar", (char.ConvertFromUtf32( 175 )) );
			_specialCharacters.Add( "deg", (char.ConvertFromUtf32( 176 )) );
			_specialCharacters.Add( "plusmn", (char.ConvertFromUtf32( 177 )) );
			_specialCharacters.Add( "sup2", (char.ConvertFromUtf32( 178 )) );
			_specialCharacters.Add( "sup3", (char.ConvertFromUtf32( 179 )) );
			_specialCharacters.Add( "acute", (char.ConvertFromUtf32( 180 )) );
			_specialCharacters.Add( "micro", (char.ConvertFromUtf32( 181 )) );
			_specialCharacters.Add( "para", (char.ConvertFromUtf32( 182 )) );
			_specialCharacters.Add( "middot", (char.ConvertFromUtf32( 183 )) );
			_specialCharacters.Add( "cedil", (char.ConvertFromUtf32( 184 )) );
			_specialCharacters.Add( "sup1", (char.ConvertFromUtf32( 185 )) );
			_specialCharacters.Add( "ordm", (char.ConvertFromUtf32( 186 )) );
			_specialCharacters.Add( "raquo", (char.ConvertFromUtf32( 187 )) );
			_specialCharacters.Add( "frac14", (char.ConvertFromUtf32( 188 )) );
			_specialCharacters.Add( "frac12", (char.ConvertFromUtf32( 189 )) );
			_specialCharacters.Add( "frac34", (char.ConvertFromUtf32( 190 )) );
			_specialCharacters.Add( "iquest", (char.ConvertFromUtf32( 191 )) );
			_specialCharacters.Add( "Agrave", (char.ConvertFromUtf32( 192 )) );
			_specialCharacters.Add( "Aacute", (char.ConvertFromUtf32( 193 )) );
			_specialCharacters.Add( "Acirc", (char.ConvertFromUtf32( 194 )) );
			_specialCharacters.Add( "Atilde", (char.ConvertFromUtf32( 195 )) );
			_specialCharacters.Add( "Auml", (char.ConvertFromUtf32( 196 )) );
			_specialCharacters.Add( "Aring", (char.ConvertFromUtf32( 197 )) );
			_specialCharacters.Add( "AElig", (char.ConvertFromUtf32( 198 )) );
			_specialCharacters.Add( "Ccedil", (char.ConvertFromUtf32( 199 )) );
			_specialCharacters.Add( "Egrave", (char.ConvertFromUtf32( 200 )) );
			_specialCharacters.Add( "Eacute", (char.ConvertFromUtf32( 201 )) );
			_specialCharacters.Add( "Ecirc", (char.ConvertFromUtf32( 202 )) );
			_specialCharacters.Add( "Euml", (char.ConvertFromUtf32( 203 )) );
			_specialCharacters.Add( "Igrave", (char.ConvertFromUtf32( 204 )) );
			_specialCharacters.Add( "Iacute", (char.ConvertFromUtf32( 205 )) );
			_specialCharacters.Add( "Icirc", (char.ConvertFromUtf32( 206 )) );
			_specialCharacters.Add( "Iuml", (char.ConvertFromUtf32( 207 )) );
			_specialCharacters.Add( "ETH", (char.ConvertFromUtf32( 208 )) );
			_specialCharacters.Add( "Ntilde", (char.ConvertFromUtf32( 209 )) );
			_specialCharacters.Add( "Ograve", (char.ConvertFromUtf32( 210 )) );
			_specialCharacters.Add( "Oacute", (char.ConvertFromUtf32( 211 )) );
			_specialCharacters.Add( "Ocirc", (char.ConvertFromUtf32( 212 )) );
			_specialCharacters.Add( "Otilde", (char.ConvertFromUtf32( 213 )) );
			_specialCharacters.Add( "Ouml", (char.ConvertFromUtf32( 214 )) );
			_specialCharacters.Add( "times", (char.ConvertFromUtf32( 215 )) );
			_specialCharacters.Add( "Oslash", (char.ConvertFromUtf32( 216 )) );
			_specialCharacters.Add( "Ugrave", (char.ConvertFromUtf32( 217 )) );
			_specialCharacters.Add( "Uacute", (char.ConvertFromUtf32( 218 )) );
			_specialCharacters.Add( "Ucirc", (char.ConvertFromUtf32( 219 )) );
			_specialCharacters.Add( "Uuml", (char.ConvertFromUtf32( 220 )) );
			_specialCharacters.Add( "Yacute", (char.ConvertFromUtf32( 221 )) );
			_specialCharacters.Add( "THORN", (char.ConvertFromUtf32( 222 )) );
			_specialCharacters.Add( "szlig", (char.ConvertFromUtf32( 223 )) );
			_specialCharacters.Add( "agrave", (char.ConvertFromUtf32( 224 )) );
			_specialCharacters.Add( "aacute", (char.ConvertFromUtf32( 225 )) );
			_specialCharacters.Add( "acirc", (char.ConvertFromUtf32( 226 )) );
			_specialCharacters.Add( "atilde", (char.ConvertFromUtf32( 227 )) );
			_specialCharacters.Add( "auml", (char.ConvertFromUtf32( 228 )) );
			_specialCharacters.Add( "aring", (char.ConvertFromUtf32( 229 )) );
			_specialCharacters.Add( "aelig", (char.ConvertFromUtf32( 230 )) );
			_specialCharacters.Add( "ccedil", (char.ConvertFromUtf32( 231 )) );
			_specialCharacters.Add( "egrave", (char.ConvertFromUtf32( 232 )) );
			_specialCharacters.Add( "eacute", (char.ConvertFromUtf32( 233 )) );
			_specialCharacters.Add( "ecirc", (char.ConvertFromUtf32( 234 )) );
			_specialCharacters.Add( "euml", (char.ConvertFromUtf32( 235 )) );
			_specialCharacters.Add( "igrave", (char.ConvertFromUtf32( 236 )) );
			_specialCharacters.Add( "iacute", (char.ConvertFromUtf32( 237 )) );
			_specialCharacters.Add( "icirc", (char.ConvertFromUtf32( 238 )) );
			_specialCharacters.Add( "iuml", (char.ConvertFromUtf32( 239 )) );
			_specialCharacters.Add( "eth", (char.ConvertFromUtf32( 240 )) );
			_specialCharacters.Add( "ntilde", (char.ConvertFromUtf32( 241 )) );
			_specialCharacters.Add( "ograve", (char.ConvertFromUtf32( 242 )) );
			_specialCharacters.Add( "oacute", (char.ConvertFromUtf32( 243 )) );
			_specialCharacters.Add( "ocirc", (char.ConvertFromUtf32( 244 )) );
			_specialCharacters.Add( "otilde", (char.ConvertFromUtf32( 245 )) );
			_specialCharacters.Add( "ouml", (char.ConvertFromUtf32( 246 )) );
			_specialCharacters.Add( "divide", (char.ConvertFromUtf32( 247 )) );
			_specialCharacters.Add( "oslash", (char.ConvertFromUtf32( 248 )) );
			_specialCharacters.Add( "ugrave", (char.ConvertFromUtf32( 249 )) );
			_specialCharacters.Add( "uacute", (char.ConvertFromUtf32( 250 )) );
			_specialCharacters.Add( "ucirc", (char.ConvertFromUtf32( 251 )) );
			_specialCharacters.Add( "uuml", (char.ConvertFromUtf32( 252 )) );
			_specialCharacters.Add( "yacute", (char.ConvertFromUtf32( 253 )) );
			_specialCharacters.Add( "thorn", (char.ConvertFromUtf32( 254 )) );
			_specialCharacters.Add( "yuml", (char.ConvertFromUtf32( 255 )) );
			_specialCharacters.Add( "lsquo", (char.ConvertFromUtf32( 8216 )) );
			_specialCharacters.Add( "rsquo", (char.ConvertFromUtf32( 8217 )) );
			_specialCharacters.Add( "sbquo", (char.ConvertFromUtf32( 8218 )) );
			_specialCharacters.Add( "ldquo", (char.ConvertFromUtf32( 8220 )) );
			_specialCharacters.Add( "rdquo", (char.ConvertFromUtf32( 8221 )) );
			_specialCharacters.Add( "bdquo", (char.ConvertFromUtf32( 8222 )) );
			_specialCharacters.Add( "dagger", (char.ConvertFromUtf32( 8224 )) );
			_specialCharacters.Add( "Dagger", (char.ConvertFromUtf32( 8225 )) );
			_specialCharacters.Add( "permil", (char.ConvertFromUtf32( 8240 )) );
			_specialCharacters.Add( "lsaquo", (char.ConvertFromUtf32( 8249 )) );
			_specialCharacters.Add( "rsaquo", (char.ConvertFromUtf32( 8250 )) );
			_specialCharacters.Add( "spades", (char.ConvertFromUtf32( 9824 )) );//spades
			_specialCharacters.Add( "clubs", (char.ConvertFromUtf32( 9827 )) );
			_specialCharacters.Add( "hearts", (char.ConvertFromUtf32( 9829 )) );
			_specialCharacters.Add( "diams", (char.ConvertFromUtf32( 9830 )) );
			_specialCharacters.Add( "oline", (char.ConvertFromUtf32( 8254 )) );
			_specialCharacters.Add( "larr", (char.ConvertFromUtf32( 8592 )) );
			_specialCharacters.Add( "uarr", (char.ConvertFromUtf32( 8593 )) );
			_specialCharacters.Add( "rarr", (char.ConvertFromUtf32( 8594 )) );
			_specialCharacters.Add( "darr", (char.ConvertFromUtf32( 8595 )) );
			_specialCharacters.Add( "trade", (char.ConvertFromUtf32( 8482 )) );
		
		}

		/// <summary>
		/// Decodes in two passes: numeric references via SpecialCharacterMatcher, then named
		/// entities from the table, and finally deletes anything still shaped like an entity. Empty
		/// input returns empty; a null source makes Regex.Match throw.
		/// </summary>
		private string SpecialCharactersProcessed( string source )
		{
			StringBuilder builder = new StringBuilder();
			// Index just past the previous match; text between matches is copied as is.
			int last = 0;
			Match match = SpecialCharacterMatcher.Match(source);
			while ( match.Success )
			{
				// Copies the plain text between the previous match and this one, so "a&#65;b"
				// yields "a", then "A", then "b".
				builder.Append( source.Substring( last, match.Index - last ) );
				last = match.Index + match.Length;
				Group code = match.Groups[ "code" ];
				if ( code.Success )
				{
					// The pattern only allows digits; a run of digits too long for an int, or a
					// value above the Unicode range or in the surrogate range, is kept as written.
					int codeValue;
					if ( int.TryParse( code.Value, out codeValue ) && codeValue <= 0x10FFFF && ( codeValue < 0xD800 || codeValue > 0xDFFF ) )
					{
						builder.Append( char.ConvertFromUtf32( codeValue ) );
					}
					else
					{
						builder.Append( match.Value );
					}
				}
				// Resumes the search after the consumed reference, so a decoded character is never
				// matched again in this loop.
				match = SpecialCharacterMatcher.Match( source, last );
			}
			// Appends any trailing text after the last reference; with no matches at all this
			// copies the whole source.
			if ( last < source.Length )
			{
				builder.Append( source.Substring( last ) );
			}
			string processed = builder.ToString();
			// Each key is used as a regex pattern; every key is letters and digits only, so the
			// pattern matches the name literally.
			foreach ( string key in _specialCharacters.Keys )
			{
				string find = "&" + key + ";";
				string replace = _specialCharacters[ key ];
				
				// Matching is case-sensitive, so "&AMP;" is left here but later removed by the
				// catch-all. A numeric reference decoded to "&" can combine with following text:
				// "&#38;lt;" becomes "&lt;" and then "<".
				processed = Regex.Replace( processed, find, replace );
			}

			// now remove any not processed
			processed = Regex.Replace( processed, "&(.{2,6});", string.Empty, RegexOptions.IgnoreCase );
			// The catch-all above deletes any "&", two to six non-newline characters and ";", so
			// plain text such as "a &b c; d" loses "&b c;". A kept surrogate reference like
			// "&#55296;" falls in that range too and is deleted.
			return processed;
		}

		/// <summary>
		/// Using the current settings, process the source parameter and
		/// return the output
		/// </summary>
		/// <param name="source">source</param>
		/// <returns>text processed from source and markup removed</returns>
		public string Process( string source )
		{
			// The steps below run in a fixed order that later steps depend on; a null source
			// throws on its first string or regex call.
			string temp = source;

			// process linebreaks first
			if ( RemoveLineBreaks )
			{
				// "\r\n" becomes two spaces, which the repeating-space pass collapses to one when
				// it is enabled. This runs first so every "\r" seen later comes from a tag
				// replacement.
				temp = temp.Replace( '\r', ' ' );
				temp = temp.Replace( '\n', ' ' );
			}

			if ( RemoveTabs )
			{
				// Runs before table cells become tabs, so only tabs from the source are removed
				// and inserted ones survive.
				temp = temp.Replace( "\t", string.Empty );
			}

			if ( RemoveRepeatingSpaces )
			{
				// Collapses runs of the space character only; tabs and other whitespace are
				// untouched.
				temp = Regex.Replace( temp, "( )+", " " );
			}

			if ( RemoveHead )
			{
				// First normalizes opening and closing head tags, with any spaces or attributes,
				// to bare "<head>" and "</head>" so the third pattern can find them. The opening
				// pattern also matches tags that merely begin with "head", such as "<header>".
				temp = Regex.Replace( temp, "<( )*head([^>])*>", "<head>", RegexOptions.IgnoreCase );
				temp = Regex.Replace( temp, "(<( )*(/)( )*head( )*>)", "</head>", RegexOptions.IgnoreCase );
				// "." does not match a newline, so a block is removed only when it sits on one
				// line; enabling RemoveLineBreaks makes multi-line blocks removable. The match is
				// greedy, so with two blocks on one line the text between them is removed as well.
				temp = Regex.Replace( temp, "(<head>).*(</head>)", string.Empty, RegexOptions.IgnoreCase );
			}
			if ( RemoveScripts )
			{
				// Same three-step normalize-then-remove scheme as the head block, with the same
				// one-line and greedy behaviour.
				temp = Regex.Replace( temp, "<( )*script([^>])*>", "<script>", RegexOptions.IgnoreCase );
				temp = Regex.Replace( temp, "(<( )*(/)( )*script( )*>)", "</script>", RegexOptions.IgnoreCase );
				temp = Regex.Replace( temp, "(<script>).*(</script>)", string.Empty, RegexOptions.IgnoreCase );
			}
			if ( RemoveStyles )
			{
				// Same scheme again for style blocks.
				temp = Regex.Replace( temp, "<( )*style([^>])*>", "<style>", RegexOptions.IgnoreCase );
				temp = Regex.Replace( temp, "(<( )*(/)( )*style( )*>)", "</style>", RegexOptions.IgnoreCase );
				temp = Regex.Replace( temp, "(<style>).*(</style>)", string.Empty, RegexOptions.IgnoreCase );
			}
			if ( ProcessTableCells )
			{
				// Each opening td tag, attributes included, becomes one tab; closing tags are left
				// for the generic strip below.
				temp = Regex.Replace( temp, "<( )*td([^>])*>", "\t", RegexOptions.IgnoreCase );
			}
			if ( ProcessBr )
			{
				// Matches only "<br>" with optional spaces; "<br/>" and "<br />" do not match and
				// are later removed without inserting a break.
				temp = Regex.Replace( temp, "<( )*br( )*>", "\r", RegexOptions.IgnoreCase );
			}
			if ( ProcessLi )
			{
				// Only bare "<li>" matches; an li tag with attributes is stripped later with no
				// break.
				temp = Regex.Replace( temp, "<( )*li( )*>", "\r", RegexOptions.IgnoreCase );
			}
			if ( ProcessDiv )
			{
				// Opening div, tr and p tags each become two carriage returns, that is, a blank
				// line; the p pattern also matches any tag starting with "p", such as "<pre>".
				temp = Regex.Replace( temp, "<( )*div([^>])*>", "\r\r", RegexOptions.IgnoreCase );
			}
			if ( ProcessTableRows )
			{
				temp = Regex.Replace( temp, "<( )*tr([^>])*>", "\r\r", RegexOptions.IgnoreCase );
			}
			if ( ProcessParagraph )
			{
				temp = Regex.Replace( temp, "<( )*p([^>])*>", "\r\r", RegexOptions.IgnoreCase );
			}

			// Removes every tag that remains. It runs before entity decoding, so a decoded
			// "&lt;b&gt;" stays in the output as literal "<b>".
			temp = Regex.Replace( temp, "<[^>]*>", string.Empty, RegexOptions.IgnoreCase );

			// Entity decoding runs after tag stripping, so decoded "<" and ">" stay in the output.
			if ( ProcessSpecialCharacters )
			{
				temp = SpecialCharactersProcessed( temp );
			}

			// Newlines are folded into carriage returns so the clean-up below only has to look for
			// "\r"; any "\r\n" still present becomes "\r\r".
			temp = temp.Replace("\n","\r");

			if ( RemoveExtraLineBreaks )
			{
				// Deletes spaces sitting between two line or cell separators so the run-shrinking
				// step sees adjacent separators.
				temp = Regex.Replace( temp, "(\r)( )+(\r)", "\r\r", RegexOptions.IgnoreCase );
				temp = Regex.Replace( temp, "(\t)( )+(\t)", "\t\t", RegexOptions.IgnoreCase );
				temp = Regex.Replace( temp, "(\t)( )+(\r)", "\t\r", RegexOptions.IgnoreCase );
				temp = Regex.Replace( temp, "(\r)( )+(\t)", "\r\t", RegexOptions.IgnoreCase );
				// Tabs between two carriage returns are dropped, then a run of tabs after a
				// carriage return becomes a single tab.
				temp = Regex.Replace( temp, "(\r)(\t)+(\r)", "\r\r", RegexOptions.IgnoreCase );
				temp = Regex.Replace( temp, "(\r)(\t)+", "\r\t", RegexOptions.IgnoreCase );
				string findReturns = "\r\r\r";
				string findTabs = "\t\t\t\t\t";
				// The bound is re-read each pass as the string shrinks. Each pass shrinks runs of
				// exactly the current search length and then lengthens the search strings by one.
				// Example: five "\r" become four on the first pass (search of three, one
				// non-overlapping hit), then two on the next pass (search of four). Five tabs
				// likewise become four.
				for ( int i = 0; i < temp.Length; i++ )
				{
					temp = temp.Replace( findReturns, "\r\r" );
					temp = temp.Replace( findTabs, "\t\t\t\t" );
					findReturns += "\r";
					findTabs += "\t";
				}
			}
			// The result keeps "\r" as its only line separator, since every "\n" has been
			// converted.
			return temp;
		}
	}
}
