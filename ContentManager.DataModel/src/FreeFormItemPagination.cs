/*
 * Defines three pagination settings for free-form items, all derived from one abstract base that
 * keeps Name out of XML. The automatic kind turns pages on a timer and uses an animation. The
 * manual kind shows Back and Next captions, each with its own text format, and the overflow kind
 * shows a single caption. Each kind compares and hashes only its own settings, and Assign copies
 * them after base.Assign, cloning TextFormat objects only when Cloning is set. The manual and
 * overflow kinds report their non-null TextFormat objects as dependent persistent items.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    /// <summary>
    /// The XmlInclude list lets XmlSerializer read and write all three concrete kinds through this
    /// base type.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(FreeFormItemPaginationManual))]
    [XmlInclude(typeof(FreeFormItemPaginationAutomatic))]
    [XmlInclude(typeof(FreeFormItemPaginationOverflow))]
    public abstract class FreeFormItemPagination : BaseLevel
    {
        [XmlIgnore]
        public override bool NameSpecified
        {
            // For XmlSerializer, a NameSpecified of false keeps Name out of the output for every
            // pagination kind.
            get { return false; }
        }
    }

    public class FreeFormItemPaginationAutomatic : FreeFormItemPagination
    {
        /// <summary>
        /// Defaults are 10000 ms per page (10 s) and 2000 ms per animation, and Animation starts at
        /// its enum's default value.
        /// </summary>
        private int _pageDuration = 10000;   // Pages change every N msec.
        private PaginationAnimation _animation;
        private int _animationDuration = 2000;    // Animation changes last N msec.

        [ExternalProperty("property_paginationPageDuration")]
        public virtual int PageDuration
        {
            get { return _pageDuration; }
            set
            {
                // Zero is accepted. Only a negative duration throws, and the old value stays in
                // place.
                if (value < 0)
                    throw new ArgumentException("Duration value must be non-negative, not " + value + ".");

                _pageDuration = value;
            }
        }

        [ExternalProperty("property_paginationAnimation")]
        public virtual PaginationAnimation Animation
        {
            get { return _animation; }
            set { _animation = value; }
        }

        /// <summary>
        /// Animation-specific serialization code.
        /// </summary>
        [XmlIgnore]
        public virtual string SerializableAnimation
        {
            // Writes the enum member name. Reading uses Enum.Parse, which is case-sensitive here
            // and throws ArgumentException for a name the enum lacks.
            get { return Animation.ToString(); }
            set { Animation = (PaginationAnimation)Enum.Parse(typeof(PaginationAnimation), value); }
        }

        [ExternalProperty("property_paginationAnimationDuration")]
        public virtual int AnimationDuration
        {
            get { return _animationDuration; }
            set
            {
                if (value < 0)
                    throw new ArgumentException("Duration value must be non-negative, not " + value + ".");
                
                _animationDuration = value;
            }
        }

        /// <summary>
        /// Compares only the three automatic settings and no base fields, so objects with different
        /// base state but equal animation and durations are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var o = obj as FreeFormItemPaginationAutomatic;

            if (o == null) return false;
            if (this == obj) return true;

            return Animation.Equals(o.Animation)
                && AnimationDuration.Equals(o.AnimationDuration)
                && PageDuration.Equals(o.PageDuration);
        }

        public override int GetHashCode()
        {
            // The hash uses the same three values as Equals, so equal objects give equal hashes.
            return Animation.GetHashCode() ^ AnimationDuration.GetHashCode() ^ PageDuration.GetHashCode();
        }

        public override void Assign(object source)
        {
            // Assigning an object to itself does nothing, not even base.Assign.
            if (this == source) return;

            base.Assign(source);

            // A source of another type makes this cast throw InvalidCastException after
            // base.Assign has already run.
            var o = (FreeFormItemPaginationAutomatic)source;
            // Copying through the properties runs the non-negative checks again on both durations.
            Animation         = o.Animation;
            AnimationDuration = o.AnimationDuration;
            PageDuration      = o.PageDuration;
        }
    }

    [Serializable]
    public class FreeFormItemPaginationManual : FreeFormItemPagination
    {
        /// <summary>
        /// Each new object gets its own Back and Next TextFormat instances from these initializers:
        /// Arial, 9 pt, bold, black, middle-left aligned. Back sits at the lower left and Next at
        /// the lower right.
        /// </summary>
        private string _backText = "Back";
        private PaginationTextPosition _backTextPosition = PaginationTextPosition.LowerLeft;
        private TextFormat _backTextFormat =
            new TextFormat
            {
                FamilyName = "Arial",
                Alignment = System.Drawing.ContentAlignment.MiddleLeft,
                ForeColor = System.Drawing.Color.Black,
                Style = System.Drawing.FontStyle.Bold,
                SizeInPoints = 9f
            };

        private string _nextText = "Next";
        private PaginationTextPosition _nextTextPosition = PaginationTextPosition.LowerRight;
        private TextFormat _nextTextFormat =
            new TextFormat
            {
                FamilyName = "Arial",
                Alignment = System.Drawing.ContentAlignment.MiddleLeft,
                ForeColor = System.Drawing.Color.Black,
                Style = System.Drawing.FontStyle.Bold,
                SizeInPoints = 9f
            };
        
        /// <summary>
        /// Animation and AnimationDuration repeat the automatic kind's defaults and rules, but this
        /// kind has no PageDuration.
        /// </summary>
        private PaginationAnimation _animation;
        private int _animationDuration = 2000;    // Animation changes last N msec.

        [ExternalProperty("property_backText")]
        public virtual string BackText
        {
            get { return _backText; }
            set { _backText = value; }
        }

        [ExternalProperty("property_backTextPosition")]
        public virtual PaginationTextPosition BackTextPosition
        {
            get { return _backTextPosition; }
            set { _backTextPosition = value;  }
        }

        /// <summary>
        /// Back text position-specific serialization code.
        /// </summary>
        [XmlIgnore]
        public virtual string SerializableBackTextPosition
        {
            get { return BackTextPosition.ToString(); }
            // Reads and writes the PaginationTextPosition member name, and an unknown or wrongly
            // cased name makes Enum.Parse throw ArgumentException.
            set { BackTextPosition = (PaginationTextPosition)Enum.Parse(typeof(PaginationTextPosition), value); }
        }

        [ExternalProperty("property_backTextFormat")]
        public virtual TextFormat BackTextFormat
        {
            get { return _backTextFormat; }
            // A null value is ignored, so this setter never makes the format null, and other
            // values go through ProcessChange.
            set { if (value != null) this.ProcessChange(ref _backTextFormat, value); }
        }

        [ExternalProperty("property_nextText")]
        public virtual string NextText
        {
            get { return _nextText; }
            set { _nextText = value; }
        }

        [ExternalProperty("property_nextTextPosition")]
        public virtual PaginationTextPosition NextTextPosition
        {
            get { return _nextTextPosition; }
            set { _nextTextPosition = value; }
        }

        /// <summary>
        /// Next text position-specific serialization code.
        /// </summary>
        [XmlIgnore]
        public virtual string SerializableNextTextPosition
        {
            get { return NextTextPosition.ToString(); }
            // Uses the same name-based round trip as SerializableBackTextPosition.
            set { NextTextPosition = (PaginationTextPosition)Enum.Parse(typeof(PaginationTextPosition), value); }
        }

        [ExternalProperty("property_nextTextFormat")]
        public virtual TextFormat NextTextFormat
        {
            get { return _nextTextFormat; }
            set { if (value != null) this.ProcessChange(ref _nextTextFormat, value); }
        }

        [ExternalProperty("property_paginationAnimation")]
        public virtual PaginationAnimation Animation
        {
            get { return _animation; }
            set { _animation = value; }
        }

        /// <summary>
        /// Animation-specific serialization code.
        /// </summary>
        [XmlIgnore]
        public virtual string SerializableAnimation
        {
            get { return Animation.ToString(); }
            set { Animation = (PaginationAnimation)Enum.Parse(typeof(PaginationAnimation), value); }
        }

        [ExternalProperty("property_paginationAnimationDuration")]
        public virtual int AnimationDuration
        {
            get { return _animationDuration; }
            set
            {
                // Same rule as the automatic kind: zero passes, and a negative value throws and
                // leaves the old duration.
                if (value < 0)
                    throw new ArgumentException("Duration value must be non-negative, not " + value + ".");
                
                _animationDuration = value;
            }
        }

        /// <summary>
        /// Compares all eight manual settings. Texts and formats are null-checked so that null
        /// matches only null, and strings compare with string.Equals, so case counts.
        /// </summary>
        public override bool Equals(object obj)
        {
            var o = obj as FreeFormItemPaginationManual;

            if (o == null) return false;
            if (this == obj) return true;

            return Animation.Equals(o.Animation)
                && AnimationDuration.Equals(o.AnimationDuration)
                && BackTextPosition.Equals(o.BackTextPosition)
                && NextTextPosition.Equals(o.NextTextPosition)
                && (BackText == null ? o.BackText == null : BackText.Equals(o.BackText))
                && (NextText == null ? o.NextText == null : NextText.Equals(o.NextText))
                && (BackTextFormat == null ? o.BackTextFormat == null : BackTextFormat.Equals(o.BackTextFormat))
                && (NextTextFormat == null ? o.NextTextFormat == null : NextTextFormat.Equals(o.NextTextFormat));
        }

        public override int GetHashCode()
        {
            // The four value-type settings are always hashed, and the four references are folded
            // in below only when non-null.
            int hash = Animation.GetHashCode() ^ AnimationDuration.GetHashCode()
                ^ BackTextPosition.GetHashCode() ^ NextTextPosition.GetHashCode();

            // A null reference adds nothing to the hash, which matches the null-equals-null rule
            // in Equals.
            if (BackText != null)      hash ^= BackText.GetHashCode();
            if (NextText != null)      hash ^= NextText.GetHashCode();
            if (BackTextFormat != null)  hash ^= BackTextFormat.GetHashCode();
            if (NextTextFormat != null)  hash ^= NextTextFormat.GetHashCode();

            return hash;
        }

        public override void Assign(object source)
        {
            // Self-assignment returns before base.Assign. A source of another type makes the cast
            // below throw InvalidCastException after base.Assign has run.
            if (this == source) return;

            base.Assign(source);

            var o = (FreeFormItemPaginationManual)source;

            BackText          = o.BackText;
            BackTextPosition  = o.BackTextPosition;
            // With Cloning set, each TextFormat is cloned; otherwise the source's own instance is
            // handed to the setter. A null source format leaves the current one in place because
            // the setter ignores null.
            BackTextFormat    = (Cloning ? this.Clone(o.BackTextFormat) : o.BackTextFormat);
            NextText          = o.NextText;
            NextTextPosition  = o.NextTextPosition;
            NextTextFormat    = (Cloning ? this.Clone(o.NextTextFormat) : o.NextTextFormat);
            Animation         = o.Animation;
            AnimationDuration = o.AnimationDuration;
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Builds a new list from the base items and appends each non-null TextFormat, so
                // both formats appear with the base's dependent items.
                var childLevels = new List<ILevel>(base.DependentPersistentItems);

                if (BackTextFormat != null)
                    childLevels.Add(BackTextFormat);

                if (NextTextFormat != null)
                    childLevels.Add(NextTextFormat);

                return childLevels;
            }
        }
    }

    public class FreeFormItemPaginationOverflow : FreeFormItemPagination
    {
        /// <summary>
        /// By default the caption reads "More" at the lower left, in its own Arial 9 pt bold black
        /// middle-left TextFormat.
        /// </summary>
        private string _overflowText = "More";
        private PaginationTextPosition _overflowTextPosition = PaginationTextPosition.LowerLeft;
        private TextFormat _overflowTextFormat =
            new TextFormat
            {
                FamilyName = "Arial",
                Alignment = System.Drawing.ContentAlignment.MiddleLeft,
                ForeColor = System.Drawing.Color.Black,
                Style = System.Drawing.FontStyle.Bold,
                SizeInPoints = 9f
            };

        [ExternalProperty("property_overflowText")]
        public virtual string OverflowText
        {
            get { return _overflowText; }
            set { _overflowText = value; }
        }

        [ExternalProperty("property_overflowTextPosition")]
        public virtual PaginationTextPosition OverflowTextPosition
        {
            get { return _overflowTextPosition; }
            set { _overflowTextPosition = value;  }
        }

        /// <summary>
        /// Overflow text position-specific serialization code.
        /// </summary>
        [XmlIgnore]
        public virtual string SerializableOverflowTextPosition
        {
            get { return OverflowTextPosition.ToString(); }
            // Uses the same name-based round trip as the manual kind's position strings, and an
            // unknown name makes Enum.Parse throw.
            set { OverflowTextPosition = (PaginationTextPosition)Enum.Parse(typeof(PaginationTextPosition), value); }
        }

        [ExternalProperty("property_overflowTextFormat")]
        public virtual TextFormat OverflowTextFormat
        {
            get { return _overflowTextFormat; }
            // As with the manual kind's format setters, null is ignored and other values go
            // through ProcessChange.
            set { if (value != null) this.ProcessChange(ref _overflowTextFormat, value); }
        }

        public override bool Equals(object obj)
        {
            var o = obj as FreeFormItemPaginationOverflow;

            if (o == null) return false;
            if (this == obj) return true;

            // Compares position, text and format through EqualsHelpers and no base fields, and
            // GetHashCode uses the same three values.
            return OverflowTextPosition.Equals(o.OverflowTextPosition)
                && EqualsHelpers.ObjectEquals(OverflowText, o.OverflowText)
                && EqualsHelpers.ObjectEquals(OverflowTextFormat, o.OverflowTextFormat);
        }

        public override int GetHashCode()
        {
            return OverflowTextPosition.GetHashCode() 
                ^ EqualsHelpers.ObjectGetHashCode(OverflowText) ^ EqualsHelpers.ObjectGetHashCode(OverflowTextFormat);
        }

        public override void Assign(object source)
        {
            if (this == source) return;

            base.Assign(source);

            // A source of another type throws InvalidCastException here, after base.Assign.
            var o = (FreeFormItemPaginationOverflow)source;
            OverflowText = o.OverflowText;
            OverflowTextPosition = o.OverflowTextPosition;
            // Cloning decides between a clone and the source's own format, and the setter drops a
            // null source format.
            OverflowTextFormat  = (Cloning ? this.Clone(o.OverflowTextFormat) : o.OverflowTextFormat);
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                var childLevels = new List<ILevel>(base.DependentPersistentItems);

                // Only a non-null format is listed as a dependent item.
                if (OverflowTextFormat != null)
                    childLevels.Add(OverflowTextFormat);

                return childLevels;
            }
        }
    }
}
