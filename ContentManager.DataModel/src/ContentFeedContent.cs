/*
 * Specializes EventListContent for a content feed. Each property it overrides only forwards its
 * getter and setter to the base class, so values behave exactly as in the base. The overrides
 * exist to attach attributes: XmlIgnore keeps the property out of XML serialization, and on the
 * duration and page-duration members Browsable(false) also hides it from property grids.
 * RequiresDuration reports that no duration is needed. Assign copies nothing of its own and relies
 * on the base class for all state.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    [Serializable]
    public class ContentFeedContent : EventListContent
    {
        public ContentFeedContent() { }

        /// <summary>
        /// Returns false unconditionally, so callers asking whether this content needs a duration
        /// get false whatever Duration, DurationTicks or UseExactDuration hold.
        /// </summary>
        public override bool RequiresDuration()
        {
            return false;
        }

        #region Properties to Avoid Display in Client UI

        /// <summary>
        /// Unique identifier of substitution content that is substituted if the event feed is not available.
        /// </summary>
        [XmlIgnore]
        public override string AlternateContentUniqueId
        {
            get
            {
                return base.AlternateContentUniqueId;
            }
            set
            {
                base.AlternateContentUniqueId = value;
            }
        }

        /// <summary>
        /// Like every override in this region, this one adds no logic: it reads and writes the base
        /// value and only changes how the property is serialized or shown.
        /// </summary>
        [XmlIgnore]
        public override bool ForwardPlayBehaviors
        {
            get
            {
                return base.ForwardPlayBehaviors;
            }
            set
            {
                base.ForwardPlayBehaviors = value;
            }
        }

        [XmlIgnore]
        public override string PageDurationVariableName
        {
            get
            {
                return base.PageDurationVariableName;
            }
            set
            {
                base.PageDurationVariableName = value;
            }
        }

        [XmlIgnore]
        public override string DurationVariableName
        {
            get
            {
                return base.DurationVariableName;
            }

            set
            {
                base.DurationVariableName = value;
            }
        }

        /// <summary>
        /// Duration and DurationTicks are both hidden from XML and from browsable property lists,
        /// which fits RequiresDuration returning false.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public override TimeSpan Duration
        {
            get
            {
                return base.Duration;
            }
            set
            {
                base.Duration = value;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public override long DurationTicks
        {
            get
            {
                return base.DurationTicks;
            }
            set
            {
                base.DurationTicks = value;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public override bool UseExactDuration
        {
            get
            {
                return base.UseExactDuration;
            }
            set
            {
                base.UseExactDuration = value;
            }
        }

        /// <summary>
        /// The page-duration group (UsePageDuration, PageDuration, PageDurationTicks,
        /// PageDurationVariableName) is excluded from serialization, and all but the variable name
        /// are also non-browsable.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public override bool UsePageDuration
        {
            get
            {
                return base.UsePageDuration;
            }
            set
            {
                base.UsePageDuration = value;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public override TimeSpan PageDuration
        {
            get
            {
                return base.PageDuration;
            }
            set
            {
                base.PageDuration = value;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public override long PageDurationTicks
        {
            get
            {
                return base.PageDurationTicks;
            }
            set
            {
                base.PageDurationTicks = value;
            }
        }

        /// <summary>
        /// The swipe and paging settings below are only kept out of XML. They carry no Browsable
        /// attribute here, so they stay visible wherever the base declaration allows.
        /// </summary>
        [XmlIgnore]
        public override bool PaginateOnHorizontalSwipe
        {
            get
            {
                return base.PaginateOnHorizontalSwipe;
            }
            set
            {
                base.PaginateOnHorizontalSwipe = value;
            }
        }

        [XmlIgnore]
        public override bool PaginateOnVerticalSwipe
        {
            get
            {
                return base.PaginateOnVerticalSwipe;
            }
            set
            {
                base.PaginateOnVerticalSwipe = value;
            }
        }

        [XmlIgnore]
        public override PagingType PagingStyle
        {
            get
            {
                return base.PagingStyle;
            }
            set
            {
                base.PagingStyle = value;
            }
        }

        [XmlIgnore]
        public override bool IsPaginationContinuous
        {
            get
            {
                return base.IsPaginationContinuous;
            }
            set
            {
                base.IsPaginationContinuous = value;
            }
        }
        #endregion

        /// <summary>
        ///   <para>Assigns the state of the specified <paramref name="source"/> object to <b>this</b> object.  <b>This</b> object
        /// takes on the state of the other object.</para>
        /// </summary>
        /// <param name="source">
        ///   <para>The <see cref="System.Object" /> to read and assign to <b>this</b> object.</para>
        /// </param>
        public override void Assign(object source)
        {
            // The reference check skips self-assignment. Because the type declares no fields,
            // base.Assign does all the copying.
            if (this != source)
            {
                base.Assign(source);
            }
        }
    }
}
