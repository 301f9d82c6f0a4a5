/*
 * Resolves markup text against a live-data container. Markup strings go to a shared parser
 * singleton with this resolver passed along, and built-in field data goes to the live-data
 * evaluator. Clone returns a new resolver over a clone of the container.
 */
namespace ZalvaTro.Download.Markup
{
    using System;
    using ContentManager.DataModel;
    using Download.Parsers;
    using RENRORIX.Contracts;

    public class TextResolver : ITextResolver, ICloneable
    {
        private readonly LiveDataContainer _container;

        public TextResolver() 
                    : this(new LiveDataContainer())
        {
        }

        public TextResolver(LiveDataContainer container)
        {
            _container = container;
        }

        public virtual LiveDataContainer Container
        {
            get { return _container; }
        }

        public virtual IMarkupParser MarkupParser
        {
            get { return Parsers.MarkupParser.Parser; }
        }

        public string MarkupValue(string text)
        {
            return MarkupParser.Value(text, this);
        }

        public string MarkupValue(string text, ref int index)
        {
            return MarkupParser.Value(text, this, ref index);
        }

        public virtual string ResolveText(FieldDataBuiltin builtin)
        {
            IMCPSystemEventCollection _events;
            // The evaluator also reports events through the out parameter, but they are dropped
            // and only the text reaches the caller.
            return LiveDataEvaluator.FieldDataBuiltinText(builtin, this, out _events);
        }

        public object Clone()
        {
            return new TextResolver((LiveDataContainer)_container.Clone());
        }
    }
}
