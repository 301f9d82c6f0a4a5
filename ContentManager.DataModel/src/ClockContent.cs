using System.Xml.Serialization;
using ContentManager.Util.Misc;
using System.Collections.Generic;
using System;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    /// <summary>
    /// This is the class of content that handles calendars.
    /// </summary>
    public class ClockContent : InteractiveContent
    {
        #region Properties

        /// <summary>
        /// Holds the value for Layout property.
        /// </summary>
        protected ClockLayout _layout = null;

        /// <summary>
        /// This is not serialized because we serialize it specially as a raw type.
        /// </summary>
        [XmlIgnore]
        public override DynamicUrl DynamicUrl
        {
            get { return base.DynamicUrl; }
            set { base.DynamicUrl = value; }
        }

        /// <summary>
        /// This is not serialized because we serialize it manually via the timeout property.
        /// </summary>
        [XmlIgnore]
        public override TimeSpan IdleTimerDuration
        {
            get { return base.IdleTimerDuration; }
            set { base.IdleTimerDuration = value; }
        }
        /// <summary>
        /// Gets/sets the layout date for the clock.  Only one layout object is supported.
        /// </summary>
        public virtual CommonShared.MiscUtilityFunctions.SerializingXmlItemHelper Layout
        {
            get;
            set;
        }
        #endregion

        #region ILevel Interface

        /// <summary>
        /// Assigns the specified source to this instance.
        /// </summary>
        /// <param name="source">The content clock to assign to this instance.</param>
        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);

                ClockContent trueSource = (ClockContent)source;
                // This goes through the Resolution setter, so a source holding zero or less would
                // throw here.
                Resolution = trueSource.Resolution;
            }
        }

        /// <summary>
        /// Gets/sets resolution variable used by the animation update timer.
        /// </summary>
        public virtual int Resolution
        {
            get { return _resolution; }
            set
            {
                // Zero and negatives are rejected before ProcessChange, so the stored value is
                // always positive.
                if (value <= 0) throw new ArgumentException("Resolution must be positive, not " + value);
                ProcessChange(ref _resolution, value, "Resolution");
            }
        }
        /// <summary>
        /// Holds the value for Resolution.
        /// </summary>
        int _resolution = (int)ClockResolution.OneMinute;

        /// <summary>
        /// Gets/sets char resolution.
        /// </summary>
        [XmlIgnore]
        [ExternalProperty("property_resolution")]
        public virtual ClockResolution ResolutionType
        {
            // This is the same int viewed as the enum. The cast is not checked, so a value with no
            // matching member comes back as an unnamed enum value.
            get { return (ClockResolution) _resolution; }
            // Routing through Resolution applies the positive-value check to enum assignments as
            // well.
            set { Resolution = (int) value; }
        }

        /// <summary>
        /// This method returns the versioning data for this instance and the clock layout if it exists.
        /// </summary>
        /// <returns>A dictionary that stores the unique ids for all the items supporting versioning mapping to their corresponding row versions.</returns>
        public override IDictionary<Guid, int> GetDatabaseVersionData()
        {
            IDictionary<Guid, int> upToDateData = base.GetDatabaseVersionData();
            // The layout's row version is filed under Guid.Empty rather than its own id.
            // SetRowVersion reads that same key back.
            if (_layout != null)
                upToDateData[Guid.Empty] = _layout.RowVersion;

            return upToDateData;
        }
        /// <summary>
        /// This method sets the row versions to stay in sync with what the database says the row versions are.
        /// </summary>
        /// <param name="versionData">The object that stores all the unique ids of the content mapped to the row version they should be synced to.</param>
        public override void SetRowVersion(IDictionary<Guid, int> versionData)
        {
            base.SetRowVersion(versionData);
            int clockRowVersion;
            // The Guid.Empty entry is re-keyed to the layout's UniqueId, so the layout gets its
            // version under its own id. Without a layout, or without that key, the layout is left
            // alone.
            if (_layout != null && versionData.TryGetValue(Guid.Empty, out clockRowVersion))
            {
                var clockLayoutVersionData = new Dictionary<Guid, int>() { { _layout.UniqueId, clockRowVersion } };
                _layout.SetRowVersion(clockLayoutVersionData);
            }
        }
        /// <summary>
        /// This method returns a list of all database persistable content items that are INSIDE of this instance directly OR indirectly.  For example if this instance knows about a list,
        /// which itself knows about some buttons, this method would return BOTH the list instance and the array of buttons from the get go.  The list is traversed via a depth-first
        /// search.
        /// </summary>
        /// <returns>A enumerable that returns all the database persistable items inside this instance (directly or indirectly) in a depth first search.</returns>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // A new list is returned, so callers can add to it without changing the base list.
                return new List<ILevel>(base.DependentPersistentItems);
            }
        }
        #endregion
    }
}
