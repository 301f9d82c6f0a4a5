/*
 * Declares the callbacks a cached document's listener receives before a change, after a change,
 * and on error, plus a change-result enum and a stream-to-object image converter that also returns
 * a key.
 */
using System;
using System.IO;
using ZalvaTro.Download.Wayfinding;
using LumenWorks.Framework.IO.Csv;

namespace ZalvaTro.Download.Cache {
    public enum CachedDocumentChangingResult { Success, Failure, Pending }

    public interface ICachedDocumentListener {
        void CachedDocumentChanging(CachedDocument doc, object currentContent, object proposedContent, ref CachedDocumentChangingResult result);
        void CachedDocumentChanged(CachedDocument doc, object content);
        void CachedDocumentError(CachedDocument doc, Exception error);
    }

    public interface ICachedImageConverter {
        object Convert(Stream stream, out string key);
    }
}
