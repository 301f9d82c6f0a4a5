/*
 * Declares the contracts for resolving markup text. A parser lists the field names found in text
 * and produces resolved values, with overloads that take a position, collect events, or apply
 * converters. A cloneable resolver exposes its data container and parser, and resolves markup
 * strings or built-in field data.
 */
using System.Collections.Generic;

using ContentManager.DataModel;

using RENRORIX.RENRORIXDownload;
using RENRORIX.Contracts;

namespace ZalvaTro.Download {
    public interface IMarkupParser {
        IList<string> FieldNames(string text);
        string Value(string text, ITextResolver textResolver, out IMCPSystemEventCollection evtCollection, bool searchInnerMatches = false);
        string Value(string text, ITextResolver textResolver, bool searchInnerMatches = false);
        string Value(string text, ITextResolver textResolver, ref int index, bool searchInnerMatches = false);
        string Value(string text, ITextResolver textResolver, ref int index, out IMCPSystemEventCollection evtCollection, IEnumerable<TextConverter> converters = null, bool searchInnerMatches = false);
    }

    public interface ITextResolver: System.ICloneable {
        LiveDataContainer Container { get; }
        IMarkupParser MarkupParser { get; }
        string MarkupValue(string text);
        string MarkupValue(string text, ref int index);
        string ResolveText(FieldDataBuiltin fieldData);
    }
}
