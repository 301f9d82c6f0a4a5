/*
 * Defines a content type built on EventListContent that reports needing no duration and not being
 * URL-based, and keeps a group of inherited settings out of XML: dynamic URL, alternate content
 * id, forward-play flag, page-duration, swipe and paging settings, update interval and data
 * format. Each is overridden only to add XmlIgnore while get and set pass straight to the base, so
 * in memory they behave as inherited but XmlSerializer neither writes nor reads them. Assign adds
 * nothing of its own.
 */
using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    [Serializable]
    public class ControlPanelContent : EventListContent
    {

        #region Constructor

        public ControlPanelContent()
            : base()
        {
        }

        #endregion

        /// <summary>
        /// Fixed answers, the same for every instance whatever its settings.
        /// </summary>
        public override bool RequiresDuration()
        {
            return false;
        }
        public override bool IsUrlBased()
        {
            return false;
        }

        /// <summary>
        /// After an XML round trip this value is not taken from the document; it keeps whatever
        /// construction left in it.
        /// </summary>
        [XmlIgnore]
        public override DynamicUrl DynamicUrl
        {
            get
            {
                return base.DynamicUrl;
            }
            set
            {
                base.DynamicUrl = value;
            }
        }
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
        /// <summary>
        /// The paging style, like the swipe and continuity flags around it, can still be read and
        /// set in code; only XML leaves it out.
        /// </summary>
        [XmlIgnore]
        public override EventListContent.PagingType PagingStyle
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
        [XmlIgnore]
        public override TimeSpan UpdateInterval
        {
            get
            {
                return base.UpdateInterval;
            }
            set
            {
                base.UpdateInterval = value;
            }
        }
        [XmlIgnore]
        public override CommonShared.MiscUtilityFunctions.SerializingXmlItemHelper DataFormat
        {
            get
            {
                return base.DataFormat;
            }
            set
            {
                base.DataFormat = value;
            }
        }

        /// <summary>
        /// Self-assignment is skipped; otherwise all copying is left to EventListContent, since
        /// this class declares no fields of its own.
        /// </summary>
        public override void Assign(object source)
        {
            if (!ReferenceEquals(this, source))
            {
                base.Assign(source);
            }
        }

    }
}
