/*
 * Translates between content types and the facts used to choose or import files for them: display
 * names, file extensions, open-file dialog filters and MIME types. MediaType and FileExtensions
 * are chains of type checks, and the reverse lookups build on them: TypeFromPath cuts a path down
 * to its extension, and TypeFromFileExtension walks AllTypes in order, asking FileExtensions for
 * each type's list until one matches. TypeFromMimeType is a separate switch and can return types,
 * such as PdfContent and FlashContent, that the extension lookup never yields. The only shared
 * state is the static type and extension arrays, which FileExtensions and IsQuickTimeFile read on
 * every call.
 */
using System;
using System.Linq;
using System.IO;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Wayfinding;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Maps content types to display names, file extensions, file-dialog filters and MIME types.
    /// </summary>
    public static class ContentDescriptor
    {
        #region Public Members

        /// <summary>
        /// The order matters: TypeFromFileExtension returns the first type that lists an extension.
        /// ImageContent precedes MapContent, so "jpg" resolves to an image. ExcelContent precedes
        /// EventListContent, so "xls" resolves to Excel. PdfContent and FlashContent are absent, so
        /// their extensions never resolve to a type.
        /// </summary>
        public static readonly Type[] AllTypes = new[]
        {
            typeof(ClockContent),
            typeof(ContentFeedContent),
            typeof(ControlPanelContent),
            typeof(SyndicatedContent),
            typeof(ImageContent),
            typeof(DocumentContent),
            typeof(ExcelContent),
            typeof(EventListContent),
            typeof(HtmlContent),
            typeof(VideoContent),
            typeof(TextContent),
            typeof(MapContent),
            typeof(SlotTopperContent),
        };

        /// <summary>
        /// Used both for the video extension list in FileExtensions and, with QuickTimeExtensions,
        /// to build the 13 entries returned for VideoContent.
        /// </summary>
        public static string[] WmpExtensions =
            new[] { "wmv", "mpg", "mpeg", "mp3", "wav", "avi", "vob" };

        /// <summary>
        /// IsQuickTimeFile scans this array but rejects "mp4", "m4v" and "m2v" first, so only half
        /// of its entries can make it return true.
        /// </summary>
        public static string[] QuickTimeExtensions =
            new[] { "mov", "mp4", "m4v", "3gp", "3g2", "m2v" };

        /// <summary>
        /// Any type not listed throws ArgumentException. Subclasses of SystemContent all map to
        /// "System Content", and a category maps to an empty string.
        /// </summary>
        public static string MediaType(Type contentType)
        {
            // Every check except the SystemContent one compares exact types, so a class derived
            // from ImageContent, for example, falls through to the exception. A null type fails
            // each equality test and then throws NullReferenceException at the IsSubclassOf call.
            if (contentType == typeof(ClockContent))
            {
                return "Date/Time";
            }
            else if (contentType == typeof(ContentFeedContent))
            {
                return "Content Feed";
            }
            else if (contentType == typeof(ControlPanelContent))
            {
                return "Control Pad";
            }
            else if (contentType == typeof(EventListContent))
            {
                return "Live Data";
            }
            else if (contentType == typeof(SyndicatedContent))
            {
                return "Syndicated Feed";
            }
            else if (contentType == typeof(ImageContent))
            {
                return "Image";
            }
            else if (contentType == typeof(SlotTopperContent))
            {
                return "Progressive Slot Meter";
            }
            else if (contentType == typeof(DocumentContent))
            {
                return "MS Word";
            }
            else if (contentType == typeof(ExcelContent))
            {
                return "MS Excel";
            }
            else if (contentType == typeof(HtmlContent))
            {
                return "HTML";
            }
            else if (contentType == typeof(PdfContent))
            {
                return "Adobe PDF";
            }
            else if (contentType == typeof(VideoContent))
            {
                return "Video";
            }
            else if (contentType == typeof(TextContent))
            {
                return "Text";
            }
            else if (contentType == typeof(FlashContent))
            {
                return "Flash";
            }
            else if (contentType.IsSubclassOf(typeof(SystemContent)) || contentType == typeof(SystemContent))
            {
                // Covers SystemContent itself and any class derived from it at any depth.
                return "System Content";
            }
            else if (contentType == typeof(ContentCategory))
            {
                return "";
            }
            else if (contentType == typeof(MapContent))
            {
                return "Wayfinding";
            }
            else if (contentType == typeof(SignApp))
            {
                return "App";
            }
            else
            {
                // The message carries the type's name and the second argument names the parameter.
                throw new ArgumentException("Unknown type: " + contentType, "contentType");
            }
        }

        /// <summary>
        /// A null content throws NullReferenceException from GetType.
        /// </summary>
        public static string MediaType(Content c)
        {
            return MediaType(c.GetType());
        }

        /// <summary>
        /// Every branch builds a new array, so a caller may change the result without affecting
        /// later calls. Types with no branch, such as ClockContent, get an empty array.
        /// </summary>
        public static string[] FileExtensions(Type contentType)
        {
            if (contentType == typeof(ImageContent))
            {
                return new[] { "jpg", "jpeg", "png", "bmp", "gif", "tif", "tiff" };
            }
            else if (contentType == typeof(PdfContent))
            {
                // PdfContent is not in AllTypes, so "pdf" is listed here but never resolves to a
                // type through TypeFromFileExtension.
                return new[] { "pdf" };
            }
            else if (contentType == typeof(DocumentContent))
            {
                return new[] { "doc", "docx", "rtf", "dot" };
            }
            else if (contentType == typeof(VideoContent))
            {
                // 13 extensions: the WMP list followed by the QuickTime list.
                return WmpExtensions.Concat(QuickTimeExtensions).ToArray();
            }
            else if (contentType == typeof(FlashContent))
            {
                return new[] { "swf", "flv" };
            }
            else if (contentType == typeof(HtmlContent))
            {
                return new[] { "htm", "html" }; 
            }
            else if (contentType == typeof(MapContent))
            {
                // These four extensions also appear in the image list, and ImageContent comes
                // first in AllTypes, so the extension lookup never returns MapContent.
                return new[] { "jpg", "jpeg", "png", "bmp"};
            }
            else if (contentType == typeof(ExcelContent))
            {
                return new[] { "xls", "xlsx" };
            }
            else if (contentType == typeof(EventListContent))
            {
                // "xls" and "xlsx" resolve to ExcelContent first, so by extension only "csv",
                // "dta", "xml", "json" and "nss" lead here.
                return new[] { "csv", "xls", "xlsx","dta" , "xml", "json", "nss"};
            }
            else if (contentType == typeof(TextContent))
            {
                return new[] { "txt" };
            }
            else
            {
                // Types without file extensions get an empty array, never null.
                return new string[] { };
            }
        }

        /// <summary>
        /// Returns the appropriate dialog filter text to use for the specified content type.
        /// </summary>
        public static string FileDialogFilter(Type contentType)
        {
            // The filter uses "Description|patterns" pairs. The "All Files" pair is always
            // appended, e.g. "Apps (*.dsapp)|*.dsapp|All Files (*.*)|*.*". Unknown types get only
            // "All Files (*.*)|*.*".
            string filter;
            if(contentType == typeof(SignApp))
            {
                const string ext = ".dsapp";
                // With the constant this yields "Apps (*.dsapp)|*.dsapp".
                filter = String.Format("Apps (*{0})|*{0}", ext);
            }
            else if (contentType == typeof(ImageContent))
            {
                // The dialog patterns are written out separately from FileExtensions: this one
                // adds "*.imgseq", and the Word filter below has "*.xps" but not "*.dot".
                filter = "Image Files (*.jpg, *.jpeg, *.png, *.bmp, *.gif, *.tif, *.tiff, *.imgseq)|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tif;*.tiff;*.imgseq";
            }
            else if (contentType == typeof(DocumentContent))
            {
                filter = "Microsoft Word Documents (*.doc, *.docx, *.rtf, *.xps)|*.doc;*.docx;*.rtf;*.xps";
            }
            else if (contentType == typeof(ExcelContent))
            {
                filter = "Microsoft Excel Spreadsheets (*.xls, *.xlsx, *.xps)|*.xls;*.xlsx;*.xps";
            }
            else if (contentType == typeof(VideoContent))
            {
                string allAudio = "*.mp3;*.wav";
                string allVideo = "*.wmv;*.mpg;*.mpeg;*.avi;*.mov;*.mp4;*.m4v;*.3gp;*.3g2;*.m2v;*.flv;*.vob;*.imgseq";
                // Gives three description and pattern pairs, e.g. "Media
                // Files|*.wmv;...;*.imgseq;*.mp3;*.wav", then "Video Files" and "Audio Files",
                // before "All Files" is appended.
                filter = "Media Files|" + allVideo + ";" + allAudio + "|Video Files|" + allVideo + "|Audio Files|" + allAudio;
            }
            else
            {
                // PdfContent, HtmlContent, TextContent and all other types land here and end up
                // with only the "All Files" pair.
                filter = String.Empty;
            }

            // The separator is added only when a pair precedes it, so the result never starts with
            // "|".
            if (!String.IsNullOrEmpty(filter))
            {
                filter += "|";
            }

            filter += "All Files (*.*)|*.*";

            return filter;
        }

        public static string FileDialogFilter(Content c)
        {
            // A null content throws NullReferenceException from GetType.
            return ContentDescriptor.FileDialogFilter(c.GetType());
        }

        /// <summary>
        /// Backgrounds always use the image filter, whatever the background.
        /// </summary>
        public static string FileDialogFilter(IBackground b)
        {
            return ContentDescriptor.FileDialogFilter(typeof(ImageContent));
        }
        #endregion

        #region Private Helper Methods
        /// <summary>
        /// For "clip.MOV" this returns "MOV"; the case is kept, so callers compare without regard
        /// to case.
        /// </summary>
        private static string DotlessExtensionFromPath(string path)
        {
            var ext = System.IO.Path.GetExtension(path);
            // Path.GetExtension includes the leading dot, so it is stripped here. A path with no
            // extension yields an empty string.
            if (!String.IsNullOrEmpty(ext) && (ext.First() == '.'))
            {
                ext = ext.Substring(1);
            }
            return ext;
        }
        #endregion

        /// <summary>
        /// The leading dot is optional, and matching is case-insensitive. Null, "" and "." return
        /// null, as does any extension no type lists.
        /// </summary>
        public static Type TypeFromFileExtension(string ext)
        {
            if (String.IsNullOrEmpty(ext))
            {
                return null;
            }
            // Only one leading dot is removed: ".JPG" becomes "JPG" and resolves to ImageContent,
            // while "..jpg" becomes ".jpg" and matches nothing.
            if (ext.First() == '.')
            {
                ext = ext.Substring(1);
                if (String.IsNullOrEmpty(ext))
                {
                    return null;
                }
            }

            // The first four types in AllTypes list no extensions, so the scan for "jpg" passes
            // through them and stops at ImageContent.
            foreach (var type in AllTypes)
            {
                foreach (var typeExt in FileExtensions(type))
                {
                    if (typeExt.Equals(ext, StringComparison.OrdinalIgnoreCase))
                    {
                        return type;
                    }
                }
            }

            return null;
        }

        public static Type TypeFromPath(string path)
        {
            // Path.GetExtension keeps the dot, which TypeFromFileExtension strips; a path with no
            // extension gives "" and so null.
            return TypeFromFileExtension(System.IO.Path.GetExtension(path));
        }

        public static Type TypeFromMimeType(string mime)
        {
            // Null is treated as empty and falls to the default case, returning null. Lower-casing
            // makes the match case-insensitive.
            if (mime == null)
            {
                mime = String.Empty;
            }

            switch (mime.ToLower())
            {
                // video
                case "video/avi":
                case "video/mp4":
                case "video/mpeg":
                case "video/msvideo":
                case "video/ogg":
                case "video/quicktime":
                case "video/x-flv":
                case "video/x-ms-wmv":
                case "video/x-msvideo":
                // audio
                case "audio/mp4":
                case "audio/mpeg":
                case "audio/ogg":
                case "audio/vorbis":
                case "audio/vnd.rn-realaudio":
                case "audio/vnd.wave":
                case "audio/x-ms-wma":
                case "audio/x-mpeg":
                case "audio/x-mpeg3":
                case "audio/x-realaudio":
                    // Audio types map to VideoContent, in line with "mp3" and "wav" being in the
                    // video extension list.
                    return typeof(VideoContent);

                // events
                case "application/json":
                    // Only JSON maps here by MIME type, although EventListContent accepts several
                    // file extensions.
                    return typeof(EventListContent);

                // flash
                case "video/flash":
                case "application/x-shockwave-flash":
                    // FlashContent can be produced here even though no file extension leads to it.
                    return typeof(FlashContent);
                
                // word
                case "application/msword":
                case "application/vnd.openxmlformats-officedocument.wordprocessingml.document":
                    return typeof(DocumentContent);

                // excel
                case "application/msexcel":
                case "application/-msexcel":
                case "application/vnd.ms-excel":
                case "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet":
                    return typeof(ExcelContent);

                // image
                case "image/jpg":
                case "image/jpeg":
                case "image/pjpeg":
                case "image/gif":
                case "image/png":
                case "image/x-png":
                case "image/tiff":
                case "image/bmp":
                    return typeof(ImageContent);

                // pdf
                case "application/pdf":
                case "application/x-pdf":
                    return typeof(PdfContent);

                // html
                case "text/html":
                    return typeof(HtmlContent);

                // text
                case "text/plain":
                case "text/xml":
                    // By MIME type, XML is TextContent, whereas the ".xml" extension resolves to
                    // EventListContent.
                    return typeof(TextContent);

                // other
                default:
                    // Unlisted or empty MIME types give null, so callers must handle a missing
                    // type.
                    return null;
            }
        }

        /// <summary>
        /// Returns true only for "mov", "3gp" and "3g2". "mp4", "m4v" and "m2v" are in the
        /// QuickTime list but are excluded explicitly.
        /// </summary>
        public static bool IsQuickTimeFile(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return false;
            }

            // For "clip.MOV" this gives "MOV", which passes the exclusions and matches "mov"
            // below, so the method returns true; "a.mp4" is stopped by the first exclusion.
            var ext = DotlessExtensionFromPath(path);
            if (String.IsNullOrEmpty(ext))
            {
                return false;
            }

            var result = false;

            if (!"mp4".Equals(ext, StringComparison.CurrentCultureIgnoreCase) &&
                !"m4v".Equals(ext, StringComparison.CurrentCultureIgnoreCase) &&
                !"m2v".Equals(ext, StringComparison.CurrentCultureIgnoreCase))
            {
                foreach (var qtExt in QuickTimeExtensions)
                {
                    if (qtExt.Equals(ext, StringComparison.OrdinalIgnoreCase))
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }
    }
}
