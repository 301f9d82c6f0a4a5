/*
 * Classifies a URL or file extension into a content kind. GetExtensionType pulls an uppercase
 * extension out of a URL, and ExtensionToContentType maps that extension through a fixed table.
 * DetermineContentTypeByURL chains the two and reports whether a known kind was found. Nothing is
 * kept between calls.
 */
using System;

namespace CommonShared
{
    public static class FileTypeHelper
    {
        /// <summary>
        /// The aliases in the second group share the numeric values of the first, so for example
        /// VIDEOCONTENT == MOVIE is true and a value can be named either way.
        /// </summary>
        public enum FileContentType
        {
            UNKOWN = 0,
            HTML = 1,
            MOVIE = 2,
            TICKER = 3,
            TEXT = 4,
            PDF = 5,
            IMAGE = 6,
            CLOCK = 7,
            SYNDICATED_TICKER = 8,
            SYNDICATED_TEXT = 9,
            EVENTLIST = 10,
            CONTROLPAD = 11,

            // Names the live data items use for the same kinds.
            INVALID = UNKOWN,
            VIDEOCONTENT = MOVIE,
            TICKERCONTENT = TICKER,
            TEXTCONTENT = TEXT,
            IMAGECONTENT = IMAGE,
            CLOCKCONTENT = CLOCK,
            RSSTICKERCONTENT = SYNDICATED_TICKER,
            RSSCONTENT = SYNDICATED_TEXT,
            EVENTLISTCONTENT = EVENTLIST,
            CONTROLPANELCONTENT = CONTROLPAD,
        }
        public static string GetExtensionType(string urlText)
        {
            var returnVal = string.Empty;
            if (string.IsNullOrEmpty(urlText)) { return returnVal; }

            // Uppercasing first makes the returned extension uppercase in both branches, which is
            // the form ExtensionToContentType's cases use.
            urlText = urlText.ToUpper();
            var tmpIndex = urlText.IndexOf("&EXTENSION=", StringComparison.InvariantCultureIgnoreCase);
            if (tmpIndex > -1)
            {
                // Skips the 11 characters of "&EXTENSION=". For "get?id=5&extension=mp4&v=2" the
                // value runs to the next '&' and gives "MP4"; with no later '&' it runs to the
                // end. Only a parameter preceded by '&' is found here, so "?extension=mp4" as the
                // first parameter falls to the path branch.
                tmpIndex += 11;
                var tmpIndex2 = urlText.IndexOf("&", tmpIndex, StringComparison.InvariantCultureIgnoreCase);
                if (tmpIndex2 > -1)
                {
                    returnVal = urlText.Substring(tmpIndex, tmpIndex2 - tmpIndex);
                }
                else
                {
                    returnVal = urlText.Substring(tmpIndex, urlText.Length - tmpIndex);
                }
            }
            else
            {
                urlText = urlText.ToUpper();
                // Cuts off the query string so dots inside parameters are not taken as the
                // extension: "CLIP.WMV?V=1.2" becomes "CLIP.WMV" and then "WMV".
                var queryIndex = urlText.IndexOf("?", StringComparison.InvariantCultureIgnoreCase);
                if (queryIndex > -1)
                {
                    urlText = urlText.Substring(0, queryIndex);
                }
                // This takes the last dot anywhere before the query string. "HOST.COM/FILE"
                // gives "COM/FILE", which maps to UNKOWN.
                tmpIndex = urlText.LastIndexOf(".", StringComparison.InvariantCultureIgnoreCase);
                if (tmpIndex == -1)
                {
                    return returnVal;
                }

                // LastIndexOf returns a value below Length, so after stepping past the dot this
                // test always holds; a trailing dot gives an empty extension.
                tmpIndex++;
                if (tmpIndex <= urlText.Length)
                {
                    returnVal = urlText.Substring(tmpIndex, urlText.Length - tmpIndex);
                }

                return returnVal;
            }
            return returnVal;
        }

        /// <summary>
        /// No error handling
        /// </summary>
        public static bool DetermineContentTypeByURL(string urlText, out FileContentType mt)
        {
            // mt is UNKOWN whenever false is returned, including for a null or empty URL, because
            // GetExtensionType then yields an empty string.
            mt = FileContentType.UNKOWN;
            bool isSuccess = false;
            var tmpExtensionType = GetExtensionType(urlText);
            
            if (tmpExtensionType != string.Empty)
            {
                mt = ExtensionToContentType(tmpExtensionType);                
                if (mt != FileContentType.UNKOWN)
                {
                    isSuccess = true;
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// Get the content type base on the extension
        /// No error handling
        /// </summary>
        public static FileContentType ExtensionToContentType(string fileExtension)
        {
            FileContentType mt = FileContentType.UNKOWN;
            // Matching uses the uppercased text, so "jpg" and "JPG" both give IMAGE, and a null
            // argument throws here. MP3 and M3U8 map to MOVIE, and CSV, JSON and XML map to
            // EVENTLIST.
            switch (fileExtension.ToUpper())
            {
                case "GIF": mt = FileContentType.IMAGE; break;
                case "PNG": mt = FileContentType.IMAGE; break;
                case "JPG": mt = FileContentType.IMAGE; break;
                case "BMP": mt = FileContentType.IMAGE; break;

                case "MP4": mt = FileContentType.MOVIE; break;
                case "MPG": mt = FileContentType.MOVIE; break;
                case "MPEG": mt = FileContentType.MOVIE; break;
                case "MPEG2": mt = FileContentType.MOVIE; break;
                case "WMV": mt = FileContentType.MOVIE; break;
                case "JPEG": mt = FileContentType.IMAGE; break;
                case "MOV": mt = FileContentType.MOVIE; break;
                case "M4V": mt = FileContentType.MOVIE; break;
                case "MP3": mt = FileContentType.MOVIE; break;
                case "M3U8": mt = FileContentType.MOVIE; break;

                case "RSS": mt = FileContentType.SYNDICATED_TEXT; break;

                case "TXT": mt = FileContentType.TEXT; break;
                case "TEXT": mt = FileContentType.TEXT; break;
                case "LOG": mt = FileContentType.TEXT; break;
                case "PDF": mt = FileContentType.PDF; break;

                case "CSV": mt = FileContentType.EVENTLIST; break;
                case "JSON": mt = FileContentType.EVENTLIST; break;
                case "XML": mt = FileContentType.EVENTLIST; break;
                
                default:
                    mt = FileContentType.UNKOWN;
                    break;
            }

            return mt;
        }

    }

}
