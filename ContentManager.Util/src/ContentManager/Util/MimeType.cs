using System;
using System.Collections.Generic;

namespace ContentManager.Util
{
    /// <summary>
    /// Maps file extensions to MIME types and back for the kinds of files content is made of.
    /// </summary>
    public static class MimeType
    {
        // Extension, MIME type. The first extension listed for a type is the one GetExtFromMimeType
        // gives.
        private static readonly string[,] Table =
        {
            { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".jpg", "image/jpg" }, { ".jpg", "image/pjpeg" },
            { ".png", "image/png" }, { ".png", "image/x-png" }, { ".gif", "image/gif" }, { ".bmp", "image/bmp" },
            { ".tif", "image/tiff" }, { ".tiff", "image/tiff" }, { ".svg", "image/svg+xml" }, { ".webp", "image/webp" },
            { ".ico", "image/x-icon" },
            { ".mp4", "video/mp4" }, { ".m4v", "video/mp4" }, { ".mpg", "video/mpeg" }, { ".mpeg", "video/mpeg" },
            { ".mov", "video/quicktime" }, { ".avi", "video/x-msvideo" }, { ".avi", "video/avi" }, { ".avi", "video/msvideo" },
            { ".wmv", "video/x-ms-wmv" }, { ".flv", "video/x-flv" }, { ".ogv", "video/ogg" }, { ".webm", "video/webm" },
            { ".3gp", "video/3gpp" }, { ".3g2", "video/3gpp2" }, { ".swf", "application/x-shockwave-flash" },
            { ".mp3", "audio/mpeg" }, { ".mp3", "audio/x-mpeg" }, { ".mp3", "audio/x-mpeg3" }, { ".m4a", "audio/mp4" },
            { ".wav", "audio/wav" }, { ".wav", "audio/vnd.wave" }, { ".wav", "audio/x-wav" }, { ".ogg", "audio/ogg" },
            { ".wma", "audio/x-ms-wma" },
            { ".html", "text/html" }, { ".htm", "text/html" }, { ".txt", "text/plain" }, { ".xml", "text/xml" },
            { ".xml", "application/xml" }, { ".css", "text/css" }, { ".csv", "text/csv" }, { ".js", "application/javascript" },
            { ".json", "application/json" }, { ".rss", "application/rss+xml" }, { ".atom", "application/atom+xml" },
            { ".pdf", "application/pdf" }, { ".doc", "application/msword" },
            { ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { ".xls", "application/vnd.ms-excel" },
            { ".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { ".ppt", "application/vnd.ms-powerpoint" },
            { ".pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
            { ".zip", "application/zip" }, { ".apk", "application/vnd.android.package-archive" },
            { ".ttf", "font/ttf" }, { ".otf", "font/otf" },
        };

        private static readonly Dictionary<string, string> MimeByExt = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, string> ExtByMime = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        static MimeType()
        {
            for (int i = 0; i < Table.GetLength(0); i++)
            {
                if (!MimeByExt.ContainsKey(Table[i, 0]))
                {
                    MimeByExt[Table[i, 0]] = Table[i, 1];
                }
                if (!ExtByMime.ContainsKey(Table[i, 1]))
                {
                    ExtByMime[Table[i, 1]] = Table[i, 0];
                }
            }
        }

        /// <summary>
        /// The MIME type of an extension such as ".png" or "PNG" (case and leading dot do not
        /// matter); null when the extension is unknown or empty.
        /// </summary>
        public static string GetMimeType(string extension)
        {
            if (String.IsNullOrEmpty(extension))
            {
                return null;
            }
            if (extension[0] != '.')
            {
                extension = "." + extension;
            }
            string mime;
            return MimeByExt.TryGetValue(extension, out mime) ? mime : null;
        }

        /// <summary>
        /// The extension, with its leading dot, for a MIME type such as "image/png"; parameters after
        /// ';' are ignored. An unknown type gives an empty string.
        /// </summary>
        public static string GetExtFromMimeType(string mimeType)
        {
            if (String.IsNullOrEmpty(mimeType))
            {
                return String.Empty;
            }
            string ext;
            return ExtByMime.TryGetValue(mimeType.Split(';')[0].Trim(), out ext) ? ext : String.Empty;
        }
    }
}
