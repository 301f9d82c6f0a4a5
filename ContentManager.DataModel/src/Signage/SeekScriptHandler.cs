using System;
using System.Linq;
using System.Collections.Generic;
using ContentManager.DataModel;

namespace Signage
{
    public class SeekScriptHandler
    {
        public SeekScriptHandler()
        {
        }

        // Creates SeekEventArgs from the seek script command arguments.
        // A page number or an operation word (first, last, prev, next) are typical,
        // but a list of name/value pairs may also be given to seek to the first match.
        public bool TryCreate( string[] args, out SeekEventArgs result )
        {
            result = null;

            // If we don't understand the command parameters, return false
            if ( args == null || args.Length == 0 )
            {
                return false;
            }

            //  See if we have the optional parameters.
            //  If not use the default.
            bool canWrap = true;
            // Options are read before the command word is parsed, so a wrap argument applies to
            // every kind of seek. An unparsable wrap value keeps the default of true.
            foreach (string arg in args.Skip(1))  // No need to search the first arg, that's the key word
            {
                if (arg.StartsWith(OptionWrap, StringComparison.CurrentCultureIgnoreCase))
                {
                    string strVal = arg.Substring(OptionWrap.Length);
                    bool val;
                    if (bool.TryParse(strVal, out val))
                    {
                        canWrap = val;
                    }
                    else
                    {
                        Logging.Logger.Warn($"Live Data player Seek: Didn\'t understand wrap argument \"{strVal}\". Using default value.");
                    }
                }
            }


            string seekText = args[0];

            // Any name/value separator makes this a field match, so such text is never tried as an
            // operation word or a page number.
            if ( seekText.Contains( DynamicUrl.NameValueSeparator ) )
            {
                IDictionary<string, string> fields = SeekFieldsFromText( seekText );
                result = new SeekEventArgs( RENRORIX.Contracts.SeekOperation.FirstMatch );
                result.SetFieldNameAndValues( fields );
            }
            else
            {
                // The operation words are checked before the number parse, so a word always wins.
                // Anything that is neither a word nor an int produces no result and the method
                // returns false.
                RENRORIX.Contracts.SeekOperation? operation = TextToOperation( seekText );
                if ( operation != null )
                {
                    result = new SeekEventArgs( operation.Value );
                }
                else
                {
                    // Couldn't find an operation. Maybe this is a page number?
                    int pageNumber;
                    if ( int.TryParse( seekText, out pageNumber ) )
                    {
                        result = new SeekEventArgs( RENRORIX.Contracts.SeekOperation.PageNumber );
                        result.PageNumber = pageNumber;
                    }
                    else
                    {
                        Logging.Logger.WarnFormat( "Invalid parameter passed to seekScriptHandler for live data seek script commmand. {0}", seekText );
                    }
                }
            }

            // A command of only unmatched or malformed pairs still gives a FirstMatch with an
            // empty field set; this check catches only failed word or number parsing.
            if ( result == null )
            {
                return false;
            }

            //  Set the optional parameter
            result.CanWrap = canWrap;
            return true;
        }

        private static RENRORIX.Contracts.SeekOperation? TextToOperation( string seekText )
        {
            // Matching ignores case, so "Next", "NEXT" and "ff" all give NextPage.
            switch ( seekText.ToLowerInvariant() )
            {
                case "first":
                    return RENRORIX.Contracts.SeekOperation.FirstPage;
                case "last":
                    return RENRORIX.Contracts.SeekOperation.LastPage;
                case "prev":
                case "back":
                case "rew":
                    return RENRORIX.Contracts.SeekOperation.PreviousPage;
                case "next":
                case "forth":
                case "ff":
                    return RENRORIX.Contracts.SeekOperation.NextPage;
            }
            return null;
        }

        private static IDictionary<string, string> SeekFieldsFromText( string seekText )
        {
            Dictionary<string, string> searchPairs = new Dictionary<string, string>();
            char[] pairSeparatorChars = { DynamicUrl.QueryPairSeparator };
            char[] nameValueSeparatorChars = { DynamicUrl.NameValueSeparator };
            // For each escaped separated String (query pair), add fieldname and value to the search pairs
            foreach ( string pair in seekText.Split( pairSeparatorChars ) )
            {
                // URL Decode each piece
                string[] pairParts = pair.Split( nameValueSeparatorChars );
                // A piece with no separator or with more than one separator is dropped silently.
                // For example "a=1&b" keeps only a.
                if ( pairParts.Length == 2 )
                {
                    // Names and values are percent-decoded after splitting, so an encoded
                    // separator inside a value does not split it.
                    string nameSubstring = Uri.UnescapeDataString( pairParts[0] );
                    string valueSubstring = Uri.UnescapeDataString( pairParts[1] );
                    searchPairs[nameSubstring] = valueSubstring;
                }
            }
            return searchPairs;
        }

        private const string OptionWrap = "wrap=";
    }
}
