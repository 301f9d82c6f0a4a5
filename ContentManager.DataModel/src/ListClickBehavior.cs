using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    ///   Base class for behaviors that can show a pop-up dialog with a list of possible options
    /// </summary>
    public abstract class ListClickBehavior : InteractiveClickBehavior
    {
        /// <summary>
        ///   Holds value for <see cref="Direction"/> property
        /// </summary>
        private PopupListDirection _direction;

        /// <summary>
        ///   Holds value for <see cref="Orientation"/> property
        /// </summary>
        private PopupListOrientation _orientation;

        /// <summary>
        ///   Holds value for <see cref="TextFormat"/> property
        /// </summary>
        private TextFormat _textFormat;

        /// <summary>
        ///   Holds value for <see cref="TextMargin"/> property
        /// </summary>
        private int _textMargin;

        /// <summary>
        ///   Holds value for <see cref="Background"/> property
        /// </summary>
        private DynamicUrl _background;

        #region Properties

        /// <summary>
        ///   Gets or sets direction of pop-up
        /// </summary>
        [ExternalProperty("property_listDirection", false, false, 110, "directionOrientation")]
        public virtual PopupListDirection Direction
        {
            get { return _direction;  }
            set { _direction = value; }
        }

        /// <summary>
        ///   Gets or sets direction of pop-up - in human-readable format.
        /// </summary>
        [XmlIgnore]
        public virtual string HumanReadableDirection
        {
            get { return Direction.ToString(); }
            // Enum.Parse is case-sensitive here and throws on an unknown name or a null value, so
            // callers must pass an exact member name.
            set { Direction = (PopupListDirection)Enum.Parse(typeof(PopupListDirection), value); }
        }

        /// <summary>
        ///   Gets or sets orientation of the pop-up
        /// </summary>
        [ExternalProperty("property_listOrientation", false, false, 120, "directionOrientation")]
        public virtual PopupListOrientation Orientation
        {
            get { return _orientation;  }
            set { _orientation = value; }
        }

        /// <summary>
        ///   Gets or sets orientation of the pop-up - in human-readable format
        /// </summary>
        [XmlIgnore]
        public virtual string HumanReadableOrientation
        {
            get { return Orientation.ToString(); }
            // Enum.Parse is case-sensitive here and throws on an unknown name or a null value, so
            // callers must pass an exact member name.
            set { Orientation = (PopupListOrientation)Enum.Parse(typeof(PopupListOrientation), value); }
        }

        /// <summary>
        ///   Gets or sets how text is formatted in pop-up element.
        /// </summary>
        [ExternalProperty("property_textFormat", false, false, 100, "background")]
        public virtual TextFormat TextFormat
        {
            get { return _textFormat;  }
            // Unlike Direction, Orientation and TextMargin, this goes through ProcessChange so the
            // change is tracked; the plain setters are not.
            set { ProcessChange(ref _textFormat, value); }
        }

        /// <summary>
        ///   Gets or sets margin (offset of text from background)
        /// </summary>
        [ExternalProperty("property_textMargin", false, false, 110, "background")]
        public virtual int TextMargin
        {
            get { return _textMargin;  }
            set { _textMargin = value; }
        }

        /// <summary>
        ///   Gets the path to the background, or empty string if there is no background
        /// </summary>
        public virtual string BackgroundPath
        {
            get
            {
                DynamicUrl bg = Background;
                // Non-file backgrounds (for example dynamic sources) report an empty path, so
                // callers cannot tell "no background" from "not a file".
                return (bg == null || !bg.IsFile()) ? string.Empty : bg.Path;
            }
            set
            {
                // The setter only fills an unset background; once Background is non-null,
                // assigning a path here is ignored. A null or empty value leaves Background null.
                if (Background == null)
                    Background = string.IsNullOrEmpty(value) ? null : new DynamicUrl(value);
            }
        }

        /// <summary>
        ///   Gets or sets location of background image for value elements
        /// </summary>
        [ExternalProperty("property_backgroundLocation", false, false, 120, "background")]
        public virtual DynamicUrl Background
        {
            get { return _background; }
            set
            {
                // Routed through ProcessChange with a description and BaseLevel.Changed, so
                // replacing the background is recorded as a change of this element.
                ProcessChange(ref _background, value, "Pop-up background",
                    BaseLevel.Changed);
            }
        }

        #endregion Properties

        /// <summary>
        ///   Resolves the element from variable sources
        /// </summary>
        /// <param name="context">Player context to resolve variables from</param>
        protected internal override void ResolveFromVariables(IPlayerContext context)
        {
            base.ResolveFromVariables(context);

            if (TextFormat != null)
                TextFormat.ResolveFromVariables(context);
        }

        /// <summary>
        /// Assigns the specified object to this instance.
        /// </summary>
        /// <param name="source">The source object to be assigned from.</param>
        public override void Assign(object source)
        {
            // Self-assignment is skipped so the base copy and the clones below do not run against
            // the same instance.
            if (this != source)
            {
                base.Assign(source);

                // The cast throws if source is not a ListClickBehavior; callers must pass a
                // compatible type.
                var src = (ListClickBehavior)source;
                // When Cloning, nested objects are copied; otherwise both instances share the same
                // TextFormat and Background.
                TextFormat = Cloning ? Clone(src.TextFormat) : src.TextFormat;
                Direction = src.Direction;
                Orientation = src.Orientation;
                TextMargin = src.TextMargin;
                Background = Cloning ? Clone(src.Background) : src.Background;
            }
        }

        /// <summary>
        /// Checks if object equals current instance
        /// </summary>
        /// <param name="obj">Object to check</param>
        /// <returns>True if all properties of the object equal corresponding properties of the current instance</returns>
        public override bool Equals(object obj)
        {
            // The cast below relies on base.Equals having already rejected objects of other types.
            if (!base.Equals(obj))
                return false;

            var lcb = (ListClickBehavior)obj;
            // Null-safe comparison: two null formats or backgrounds count as equal.
            return (TextFormat == null ? lcb.TextFormat == null : TextFormat.Equals(lcb.TextFormat)) &&
                   Direction == lcb.Direction && Orientation == lcb.Orientation && TextMargin == lcb.TextMargin &&
                   (_background == null ? lcb._background == null : _background.Equals(lcb._background));
        }

        /// <summary>
        /// Checks the hash code of the object
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // The hash uses only the runtime type, so it stays stable when mutable properties
            // change and still agrees with Equals; all instances of one type share a bucket.
            return GetType().GetHashCode();
        }

        /// <summary>
        /// List of URLs used by this instance
        /// </summary>
        public override ICollection<DynamicUrl> Urls
        {
            get
            {
                // The background is appended to the collection returned by the base, so that
                // collection must be one this override may modify.
                ICollection<DynamicUrl> urls = base.Urls;
                if (Background != null)
                    urls.Add(Background);
                return urls;
            }
        }

        /// <summary>
        /// Gets the collection of resources for which this instance depends on
        /// (e.g. the parent element that keeps this instance).
        /// </summary>
        /// <value>The dependent elements.</value>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // A new list is built so the base collection is not modified.
                var result = new List<ILevel>(base.DependentPersistentItems);
                // Nested format and background are listed so they are handled together with this
                // element.
                if (TextFormat != null)
                    result.Add(TextFormat);
                if (Background != null)
                    result.Add(Background);
                return result;
            }
        }
    }
}
