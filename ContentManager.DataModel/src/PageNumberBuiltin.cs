/*
 * Builtin field data for a page number, with an integer Offset whose changes go through
 * ProcessChange and a fixed "[Page number]" description.
 */
using System;
using System.ComponentModel;

namespace ContentManager.DataModel
{
    public class PageNumberBuiltin : FieldDataBuiltin
    {
        public const string CurrentPageKey = "_CurrentPage";
        private int _offset;

        [ExternalProperty("property_pageOffset")]
        public virtual int Offset
        {
            get
            {
                return _offset;
            }
            set
            {
                ProcessChange(ref _offset, value, "Offset");
            }
        }

        public override string Description
        {
            get { return "[Page number]"; }
        }

        public override void Assign(Object source)
        {
            if (this == source)
            {
                return;
            }
            base.Assign(source);
            PageNumberBuiltin pageNumberSource = (PageNumberBuiltin)source;
            Offset = pageNumberSource.Offset;
        }

        public override Object Clone()
        {
            // Clone builds a fresh instance with only Offset set instead of going through Assign,
            // so no other base-level values of this instance are copied into it.
            return new PageNumberBuiltin { Offset = Offset };
        }
    }
}
