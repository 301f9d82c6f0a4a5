/*
 * Describes interactive content that shows a list of events, together with its paging,
 * page-duration, alternate and detail content links and animation settings, for serialization and
 * editing. Most settings are plain fields written through ProcessChange in their setters.
 * PagingStyle is a computed view that packs three pagination flags into one PagingType value and
 * unpacks them again. Linked content is held by role name through FindContent and SetContent
 * rather than in fields. Assign copies the list's own settings from another list,
 * ResolveFromVariables lets a player variable override the page duration, and UpdateReferences
 * rewrites the alternate link after content ids are remapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using CommonShared;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Content that lists events from a database, file, or elsewhere.
    /// </summary>
    [Serializable]
    [XmlInclude( typeof(JoinedDataSet) )]
    [XmlInclude( typeof(DetailEventListContent) )]
    [XmlInclude( typeof(ContentFeedContent) )]
    [XmlInclude( typeof(ControlPanelContent) )]
    public class EventListContent : InteractiveContent
    {
        #region Paging Style

        /// <summary>
        /// Bit 0x01 marks continuous paging and is combined only with the Horizontal (0x02) or
        /// Vertical (0x04) bit, so HorizontalContinuous is 3 and VerticalContinuous is 5; the
        /// Stepped names are aliases with the same values as the plain directions.
        /// </summary>
        public enum PagingType
        {
            None                   = 0x00,
            Horizontal             = 0x02,
            HorizontalContinuous   = 0x02 | 0x01,
            Vertical               = 0x04,
            VerticalContinuous     = 0x04 | 0x01,
            Story                  = 0x08,
            Container              = 0x10,
            HorizontalStepped      = Horizontal,
            VerticalStepped        = Vertical,
        }

        /// <summary>
        /// Starts false; the other swipe flags and the continuity flag start false by the language
        /// default, so a new list reports PagingType.None.
        /// </summary>
        private bool _usePageDuration = false;
        private bool _paginateOnHorizontalSwipe;
        private bool _paginateOnVerticalSwipe;
        private bool _isPaginationContinuous;

        [ExternalProperty("property_usePageDuration", false, false, 120, "duration", false)]
        public virtual bool UsePageDuration
        {
            get { return _usePageDuration; }
            set { ProcessChange(ref _usePageDuration, value, "Use page duration"); }
        }

        public virtual bool PaginateOnHorizontalSwipe
        {
            get { return _paginateOnHorizontalSwipe; }
            set { ProcessChange(ref _paginateOnHorizontalSwipe, value, "Paginate on horizontal swipe"); }
        }

        public virtual bool PaginateOnVerticalSwipe
        {
            get { return _paginateOnVerticalSwipe; }
            set { ProcessChange(ref _paginateOnVerticalSwipe, value, "Paginate on vertical swipe"); }
        }

        public virtual bool IsPaginationContinuous
        {
            get { return _isPaginationContinuous; }
            set { ProcessChange(ref _isPaginationContinuous, value, "Continuous paging"); }
        }

        /// <summary>
        /// Not serialized itself; it is rebuilt from the three flags above, which are the stored
        /// state.
        /// </summary>
        [ExternalProperty("property_pagingStyle")]
        [XmlIgnore]
        public virtual PagingType PagingStyle
        {
            get
            {
                // The getter reads only the two direction flags and the continuity flag, and when
                // both directions are set it reports horizontal.
                var pagingStyle = 0;

                if( PaginateOnHorizontalSwipe )
                {
                    // Example: horizontal with continuity gives 2 + 1 = 3, which is
                    // HorizontalContinuous; without continuity it gives 2, which is Horizontal.
                    pagingStyle = (int)PagingType.Horizontal + ( IsPaginationContinuous ? 1 : 0 );
                }
                else if( PaginateOnVerticalSwipe )
                {
                    pagingStyle = (int)PagingType.Vertical + ( IsPaginationContinuous ? 1 : 0 );
                }

                return (PagingType)pagingStyle;
            }

            set
            {
                // Each flag is tested separately by mask; for VerticalContinuous (5), 5 & 2 = 0
                // turns horizontal off, 5 & 4 = 4 turns vertical on and 5 & 1 = 1 turns continuity
                // on, while setting None clears all three.
                PaginateOnHorizontalSwipe = ( (int)value & (int)PagingType.Horizontal ) > 0;
                PaginateOnVerticalSwipe = ( (int)value & (int)PagingType.Vertical ) > 0;
                IsPaginationContinuous = ( (int)value & 0x01 ) == 0x01;
            }
        }

        #endregion
        #region External Properties

        /// <summary>
        /// This override and those for the idle timer, size and back colour only forward to the
        /// base, so their effect is to attach these serialization and editor attributes in this
        /// class.
        /// </summary>
        [ExternalProperty("property_updateInterval")]
        [XmlIgnore]
        public override TimeSpan UpdateInterval
        {
            get { return base.UpdateInterval; }
            set { base.UpdateInterval = value; }
        }

        [XmlIgnore]
        public override TimeSpan IdleTimerDuration
        {
            get { return base.IdleTimerDuration; }
            set { base.IdleTimerDuration = value; }
        }

        [XmlIgnore]
        public override long IdleTimerDurationTicks
        {
            get { return base.IdleTimerDurationTicks; }
            set { base.IdleTimerDurationTicks = value; }
        }

        /// <summary>
        /// Marked XmlIgnore, so the TimeSpan is persisted through PageDurationTicks instead.
        /// </summary>
        [XmlIgnore]
        [ExternalProperty("property_pageDuration", false, false, 130, "duration", false)]
        public virtual TimeSpan PageDuration
        {
            get { return _pageDuration; }
            // Duration() stores the absolute value, so a span of -30 seconds is kept as 30
            // seconds.
            set { ProcessChange(ref _pageDuration, value.Duration(), "Page duration"); }
        }

        /// <summary>
        /// Carries the page duration as a tick count for XML serialization and is hidden from
        /// property grids.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public virtual long PageDurationTicks
        {
            get { return PageDuration.Ticks; }
            set { _pageDuration = TimeSpan.FromTicks( value ); }
        }

        /// <summary>
        /// Names a player variable that replaces PageDuration in ResolveFromVariables when it is
        /// present and parses as a duration.
        /// </summary>
        [ExternalProperty("property_pageDurationVariable", false, false, 140, "duration", false)]
        public virtual string PageDurationVariableName
        {
            get { return _pageDurationVariableName; }
            set { ProcessChange( ref _pageDurationVariableName, value, "Page duration variable name" ); }
        }

        /// <summary>
        /// Event lists default to a 15-minute update interval.
        /// </summary>
        protected override TimeSpan DefaultUpdateInterval()
        {
            return TimeSpan.FromMinutes( 15.0 );
        }

        #endregion
        #region Sub-elements

        /// <summary>
        /// Layout, DataFormat and JoinText hold their XML through helper items and are not copied
        /// by Assign.
        /// </summary>
        public virtual MiscUtilityFunctions.SerializingXmlItemHelper Layout
        {
            get;
            set;
        }

        public virtual MiscUtilityFunctions.SerializingXmlItemHelper DataFormat
        {
            get;
            set;
        }

        #endregion

        public EventListContent()
        {
        }

        /// <summary>
        /// Event lists always report themselves as URL-based.
        /// </summary>
        public override bool IsUrlBased()
        {
            return true;
        }

        /// <summary>
        /// Exposes the alternate content link as a string, with Guid.Empty and null both standing
        /// for no link.
        /// </summary>
        [ExternalProperty("property_alternateContent", false, false, 100, "alternate", false)]
        public virtual string AlternateContentUniqueId
        {
            get
            {
                var contentUniqueId = FindContent( "Alternate" );
                return Guid.Empty != contentUniqueId ? contentUniqueId.ToString() : null;
            }
            set
            {
                // A string holding the empty GUID is normalized to null before comparing, and
                // SetContent runs only when the value changes; a non-empty string that is not a
                // GUID makes new Guid throw FormatException.
                var val = value == Guid.Empty.ToString() ? null : value;
                if( val != AlternateContentUniqueId )
                {
                    SetContent( "Alternate", (string.IsNullOrEmpty( val ) ? Guid.Empty : new Guid( val )), "Alternate content" );
                }
            }
        }

        [ExternalProperty("property_forwardPlayBehaviors", false, false, 110, "alternate", false)]
        public virtual bool ForwardPlayBehaviors
        {
            get { return _forwardPlayBehaviors; }
            set { ProcessChange( ref _forwardPlayBehaviors, value, "Forward play behaviors" ); }
        }

        /// <summary>
        /// Linked content under the role "Detail"; unlike the alternate link it stays a Guid, and
        /// SetContent is skipped when the value is unchanged.
        /// </summary>
        public virtual Guid DetailContentUniqueId
        {
            get
            {
                return FindContent( "Detail" );
            }
            set
            {
                if( value != DetailContentUniqueId )
                {
                    SetContent( "Detail", value, "Detail content" );
                }
            }
        }

        /// <summary>
        /// After any set the animation is non-null, because null is replaced with a fresh
        /// EventListAnimation and the stored animation then gets a back-reference to this list.
        /// </summary>
        public virtual EventListAnimation Animation
        {
            get { return _animation; }
            set
            {
                if( null == value )
                {
                    value = new EventListAnimation();
                }

                ProcessChange( ref _animation, value, "Auto-highlighting", BaseLevel.Changed );
                _animation.EventListContent = this;
            }
        }

        /// <summary>
        /// Serialized under the element name JoinedDataSets rather than the property name.
        /// </summary>
        [XmlElement("JoinedDataSets")]
        public virtual MiscUtilityFunctions.SerializingXmlItemHelper JoinText
        {
            get; 
            set;
        }

        /// <summary>
        /// Base resolution runs first; then, only when a context exists and the named variable
        /// parses as a duration, PageDuration is overwritten through its setter, which keeps the
        /// absolute value.
        /// </summary>
        public override void ResolveFromVariables( IPlayerContext context )
        {
            base.ResolveFromVariables( context );

            TimeSpan newValue;
            if( null != context && Content.TryParseDurationVariable( context, PageDurationVariableName, out newValue ) )  PageDuration = newValue;
        }

        /// <summary>
        /// Builds a new list on each call from the base dependents plus the animation when present.
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                var dependents = new List<ILevel>( base.DependentPersistentItems );
                if( null != Animation )
                {
                    dependents.Add( Animation );
                }

                return dependents;
            }
        }

        /// <summary>
        /// Self-assignment does nothing. The cast requires source to be an EventListContent and
        /// throws InvalidCastException for other types. With Cloning set the animation is
        /// deep-copied; otherwise both lists share one animation object, whose back-reference the
        /// Animation setter moves to this list.
        /// </summary>
        public override void Assign( object source )
        {
            if( this != source )
            {
                base.Assign( source );

                var sourceList = (EventListContent)source;

                Animation          = (Cloning ? Clone( sourceList.Animation ) : sourceList.Animation);

                PageDuration             = sourceList.PageDuration;
                PageDurationVariableName = sourceList.PageDurationVariableName;

                UsePageDuration        = sourceList.UsePageDuration;

                // The three flags are copied rather than PagingStyle, so the exact combination is
                // carried over.
                PaginateOnHorizontalSwipe = sourceList.PaginateOnHorizontalSwipe;
                PaginateOnVerticalSwipe   = sourceList.PaginateOnVerticalSwipe;
                IsPaginationContinuous    = sourceList.IsPaginationContinuous;

                // Links go through their property setters, which call SetContent only when the
                // value differs from the current one.
                AlternateContentUniqueId = sourceList.AlternateContentUniqueId;
                DetailContentUniqueId    = sourceList.DetailContentUniqueId;

                ForwardPlayBehaviors     = sourceList.ForwardPlayBehaviors;
            }
        }

        /// <summary>
        /// Only the alternate link is remapped. Example: if the alternate id is A and idMapping
        /// holds A→B, the property becomes B; an unparseable id or one missing from the map leaves
        /// it as it was.
        /// </summary>
        public virtual void UpdateReferences( IDictionary<Guid, Guid> idMapping )
        {
            Guid newAlternate;
            if( Guid.TryParse( AlternateContentUniqueId, out newAlternate ) && idMapping.TryGetValue( newAlternate, out newAlternate ) )
            {
                AlternateContentUniqueId = newAlternate.ToString();
            }
        }

        public static DataFormat DetectDataFormat( DynamicUrl url )
        {
            return null;
        }

        [XmlIgnore]
        public override int Height
        {
            get { return base.Height; }
            set { base.Height = value; }
        }

        [XmlIgnore]
        public override int Width
        {
            get { return base.Width; }
            set { base.Width = value; }
        }

        [XmlIgnore]
        public override string BackColorHtml
        {
            get { return base.BackColorHtml; }
            set { base.BackColorHtml = value; }
        }

        protected DataFormat _dataFormat = new XmlDataFormat();
        protected EventListLayout _layout = new FreeFormEventListLayout();
        private EventListAnimation _animation = new EventListAnimation();
        /// <summary>
        /// New lists start with no page duration, no duration variable name and
        /// ForwardPlayBehaviors on.
        /// </summary>
        TimeSpan _pageDuration = TimeSpan.Zero;
        string _pageDurationVariableName = string.Empty;
        private bool _forwardPlayBehaviors = true;
    }
}
