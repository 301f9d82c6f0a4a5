using ContentManager.DataModel;
using ZalvaTro.Download;
using ZalvaTro.Download.Parsers;
using RENRORIX.Contracts;
using System;

namespace RENRORIX.RENRORIXDownload
{
    /// <summary>
    /// Resolves markup and builtin text against a live data container; cloning copies the container
    /// so clones do not share live data state.
    /// </summary>
    public class RENRORIXTextResolver : ITextResolver, ICloneable
    {
        private readonly LiveDataContainer _Container = null;

        public RENRORIXTextResolver() : this(new LiveDataContainer())
        {

        }

        public RENRORIXTextResolver(LiveDataContainer container)
        {
            _Container = container;
        }

        public virtual LiveDataContainer Container
        {
            get { return _Container; }
        }

        public virtual IMarkupParser MarkupParser
        {
            get { return ZalvaTro.Download.Parsers.MarkupParser.Parser; }
        }

        /// <summary>
        /// The markupText will be parsed according to the rules of the MarkupParser
        /// and the following types will be handled:
        ///     FieldDataBuiltin : Builtin text retrieved from life data using LiveDataManager
        ///     Makro : Lookup RENRORIX text
        ///     Url : TextUrl caption or undefined
        /// </summary>
        /// <param name="text">The markup text to evaluate</param>
        /// <returns>Text. Originals markupText or undefined value if parse fail</returns>
        public string MarkupValue(string text)
        {
            return MarkupParser.Value(text, this, false);
        }

        /// <summary>
        /// The markupText will be parsed according to the rules of the MarkupParser
        /// and the following types will be handled:
        ///     FieldDataBuiltin : Builtin text retrieved from life data using LiveDataManager
        ///     Makro : Lookup RENRORIX text
        ///     Url : TextUrl caption or undefined
        /// </summary>
        /// <param name="text">The markup text to evaluate</param>
        /// <param name="index">The position in the markup text</param>
        /// <returns>Text. Originals markupText or undefined value if parse fail</returns>
        public string MarkupValue(string text, ref int index)
        {
            return MarkupParser.Value(text, this, ref index, false);
        }

        #region Functions (public)
        /// <summary>
        /// Evaluate builtins
        /// UrlBuiltins are not evaluated by this function; null is returned for them.
        /// </summary>
        /// <param name="builtin">The builtin to evaluate</param>
        /// <returns>Null if Parse fail. Editor may wan't to handle this case.</returns>
        public virtual string ResolveText(FieldDataBuiltin builtin)
        {
            // Url builtins are left to the caller; null here is distinct from an empty resolved
            // text.
            if (builtin is UrlBuiltin == true)
            {
                return null;
            }

            IMCPSystemEventCollection eventCollection;
            // The event collection produced by evaluation is discarded; only the text is returned.
            return LiveDataEvaluator.FieldDataBuiltinText(builtin, this, out eventCollection);
        }

        public object Clone()
        {
            // The container is cloned rather than shared, so changes in the copy do not reach this
            // resolver.
            return new RENRORIXTextResolver((LiveDataContainer)_Container.Clone());
        }

        #endregion
    }
}
