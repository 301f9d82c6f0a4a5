using System;
using System.Xml.Serialization;
using JetBrains.Annotations;
using ContentManager.Util;

namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// repertoire of properties that control animation of traversing a
    /// requested route in a map.
    /// </summary>
    /// <exclude />
    [Serializable]
    [PublicAPI]
    public class RouteAnimation : BaseLevel
    {
        #region Fields needed to serialize to app data

        /// <summary>
        /// The default of -1 means the animation repeats forever.
        /// </summary>
        int _legCount = -1;
        TimeSpan _breadcrumbPauseDuration = TimeSpan.Zero;
        TimeSpan _legInterval = TimeSpan.Zero;
        /// <summary>
        /// Default speed; this class does not state its units.
        /// </summary>
        int _legSpeed = 96;
        TimeSpan _legDuration = TimeSpan.Zero;
        /// <summary>
        /// Left unset, the timing basis is the enum's first value.
        /// </summary>
        RouteAnimationTimingBasis _timingBasis;

        #endregion

        /// <summary>
        /// Construct a route animation instance.
        /// </summary>
        public RouteAnimation() { }

        /// <summary>
        /// Indicates whether <see cref="Name" /> property is specified.
        /// </summary>
        /// <value>
        /// Always <c>False</c> since route animation has no name.
        /// </value>
        [XmlIgnore]
        public override bool NameSpecified
        {
            get { return false; }
        }

        /// <summary>
        /// Gets or sets timing basis.
        /// </summary>
        /// <value>
        /// <see cref="RouteAnimationTimingBasis"/>.
        /// </value>
        public virtual RouteAnimationTimingBasis TimingBasis
        {
            get { return _timingBasis; }
            set { _timingBasis = value; }
        }

        /// <summary>
        /// Gets or sets duration of each leg of the route.
        /// </summary>
        /// <value>
        /// Duraction of each leg of the route.
        /// </value>
        [XmlIgnore]
        [UsedImplicitly]
        [ExternalProperty("property_legDuration")]
        public virtual TimeSpan LegDuration
        {
            get { return _legDuration; }
            set
            {
                _legDuration = value;
            }
        }

        /// <summary>
        /// Gets or sets linear speed along the route.
        /// </summary>
        /// <value>
        /// Linear speed along the route.
        /// </value>
        public virtual int LegSpeed
        {
            get { return _legSpeed; }
            set { _legSpeed = value; }
        }

        /// <summary>
        /// Gets or sets duration of each leg of the route, 
        /// used for database persistence.
        /// </summary>
        /// <value>
        /// Ticks of the duration.
        /// </value>
        public virtual long LegDurationTicks
        {
            get { return _legDuration.Ticks; }
            // Tick-based twins hold the same field as LegDuration; each tick is 100 ns, so
            // 10,000,000 ticks is one second.
            set { _legDuration = new TimeSpan(value); }
        }

        /// <summary>
        /// Gets or sets number of repetitions along the route.
        /// Zero suppresses animation; negative number specifies infinite or
        /// forever.
        /// </summary>
        /// <value>
        /// Number of legs along the route.
        /// </value>
        [ExternalProperty("property_legCount")]
        public virtual int LegCount
        {
            get { return _legCount; }
            set { _legCount = value; }
        }

        /// <summary>
        /// Gets or sets traversal intervals along the route.
        /// </summary>
        /// <value>
        /// Time between legs along the route.
        /// </value>
        [UsedImplicitly]
        [ExternalProperty("property_legInterval")]
        [XmlIgnore]
        public virtual TimeSpan LegInterval
        {
            get { return _legInterval; }
            set { _legInterval = value; }
        }

        /// <summary>
        /// Gets or sets the duration between legs used for database persistence.
        /// </summary>
        /// <value>
        /// Ticks of the leg interval.
        /// </value>
        public virtual long LegIntervalTicks
        {
            get { return _legInterval.Ticks; }
            set { _legInterval = new TimeSpan(value); }
        }

        /// <summary>
        /// Gets or sets duration of pause at breadcrumbs between route legs.
        /// </summary>
        /// <value>
        /// Duration of pause at breadcrumbs between route legs.
        /// </value>
        [XmlIgnore]
        [UsedImplicitly]
        public virtual TimeSpan BreadcrumbPauseDuration
        {
            get { return _breadcrumbPauseDuration; }
            set { _breadcrumbPauseDuration = value; }
        }

        /// <summary>
        /// Gets or sets duration of pause at breadcrumbs between route legs used
        /// for database persistence.
        /// </summary>
        /// <value>
        /// Duration of pause at breadcrumbs between route legs used
        /// for database persistence.
        /// </value>
        public virtual long BreadcrumbPauseDurationTicks
        {
            get { return _breadcrumbPauseDuration.Ticks; }
            set
            {
                _breadcrumbPauseDuration = new TimeSpan(value);
            }
        }

        /// <summary>
        /// Tests this Route Animation instance for equivalence with another.
        /// </summary>
        /// <param name="obj">
        /// The other object being compared with this instance.
        /// </param>
        /// <returns>
        /// <c>True</c> if the other instance is equivalent to this one.
        /// <c>False</c> if the other instance is does not equal this one.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (!(obj is RouteAnimation that)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Compares the TimeSpan values, which also covers the tick properties since both read
            // the same fields.
            return (TimingBasis == that.TimingBasis)
                   && (LegDuration == that.LegDuration)
                   && (LegSpeed == that.LegSpeed)
                   && (LegCount == that.LegCount)
                   && (LegInterval == that.LegInterval)
                   && (BreadcrumbPauseDuration == that.BreadcrumbPauseDuration);
        }

        /// <summary>
        /// Computes a hash code for this instance.
        /// </summary>
        /// <returns>
        /// The hash code value for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(TimingBasis,
                                          LegDuration,
                                          LegSpeed,
                                          LegCount,
                                          LegInterval,
                                          BreadcrumbPauseDuration);
        }

        /// <summary>
        /// Assign all property values from another source instance.
        /// </summary>
        /// <param name="source">
        /// An object instance to copy property values from.
        /// </param>
        public override void Assign(object source)
        {
            if (ReferenceEquals(this, source)) return;
            
            base.Assign(source);

            var that = (RouteAnimation) source;
            TimingBasis = that.TimingBasis;
            LegDuration = that.LegDuration;
            LegSpeed = that.LegSpeed;
            LegCount = that.LegCount;
            LegInterval = that.LegInterval;
            BreadcrumbPauseDuration = that.BreadcrumbPauseDuration;
        }
    }
}
