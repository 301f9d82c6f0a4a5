/*
 * Describes a list-click behavior that pops up the files of a directory in a template region. Its
 * settings are a path, a region id held as a GUID string, an ordered list of search patterns and a
 * refresh interval of at least one minute. Each setting can be reached in an XML form and in a
 * database form. The text descriptions resolve the region id to a name, either through a lookup
 * helper or through the target template, and share one wording routine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    public class PopupDirectoryListClickBehavior : ListClickBehavior
    {
		private string _path = string.Empty;
		private string _regionId = null;
		private IList<string> _searchPatterns = new List<string>();
		/// <summary>
		/// Starts at one day; the UpdateInterval setter keeps it at one minute or more.
		/// </summary>
		TimeSpan _updateInterval = TimeSpan.FromDays(1);

        public override void InitializeDefault(ScheduledContent schContent)
        {
            ScheduledFormatTemplateRegion parentRegion = null;
            if (schContent != null)
                parentRegion = schContent.FindParentRegion();
            // With no content or no parent region, the id falls back to Guid.Empty's string, so
            // RegionId is never null or empty after this call.
            RegionId = (parentRegion == null ? Guid.Empty : parentRegion.ContentUniqueId).ToString();
        }

        public override bool AdjustReferences(IDataLookupHelper dataHelper, ScheduledContent sourceNode, Playlist sourcePlaylist, Playlist targetPlaylist)
        {
            return true;
        }

        #region Properties

        [ExternalProperty("property_path")]
        public virtual string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        [ExternalProperty("property_regionId")]
        public virtual string RegionId
        {
            get { return _regionId; }
            set { _regionId = value; }
        }

        [XmlIgnore]
        public virtual IList<string> SearchPatterns
        {
            get { return _searchPatterns; }
            set { ProcessListChange(_searchPatterns, value, "Pop-up directory patterns"); }
        }

		[XmlIgnore]
		public virtual string DbSerializableSearchPatterns
		{
			get
			{
				return ContentManager.Util.JsonListSerializer.Serialize(_searchPatterns);
			}
			set
			{
				// Passes the existing list as the target instead of assigning a new one, so
				// _searchPatterns keeps its instance.
				ContentManager.Util.JsonListSerializer.Deserialize(value, _searchPatterns);
			}
		}

        [XmlArray("SearchPatterns")]
        public virtual string[] SerializableSearchPatterns
        {
            get
            {
                // Returns a copy, so editing the array does not change the patterns.
                return new List<string>(this.SearchPatterns).ToArray();
            }
            set
            {
                this.SearchPatterns = new List<string>(value);
            }
        }

        [XmlIgnore]
        [ExternalProperty("property_updateInterval")]
        public virtual TimeSpan UpdateInterval
        {
            get { return _updateInterval; }
            // Values under one minute are ignored without error: setting 30 seconds keeps the
            // previous value, which is one day by default. UpdateIntervalTicks passes through this
            // check too.
            set { if (value >= TimeSpan.FromMinutes(1)) _updateInterval = value; }
        }

        public virtual long UpdateIntervalTicks
        {
            get { return this.UpdateInterval.Ticks; }
            set { this.UpdateInterval = new TimeSpan(value); }
        }

        #endregion

        #region DataLookupHelper

        private string DescribePopupBehavior(string regionName)
        {
            // Region is checked before path, so a behavior missing both reports the region.
            if (string.IsNullOrEmpty(regionName))
                return "Scheduled template region invalid";
            if (string.IsNullOrEmpty(this.Path))
                return "Directory not set";
            return string.Format("Pop up list from directory '{0}' to play in region '{1}'", this.Path, regionName);
        }

        public override string ToString(IDataLookupHelper dataHelper)
        {
            // A non-empty RegionId must parse as a GUID or the Guid constructor throws
            // FormatException; an empty one yields the invalid-region text.
            return GesturePrefix + this.DescribePopupBehavior(string.IsNullOrEmpty(RegionId) ? string.Empty : this.FindRegionName(dataHelper, new Guid(this.RegionId)));
        }

        public override string ToString(ScheduledContent sourceScheduledItem, ScheduledContent targetScheduledItem)
        {
            // Falls back to the source item. Only a ScheduledFormatTemplate target can supply the
            // region by id; otherwise the region counts as invalid.
            if (targetScheduledItem == null)
                targetScheduledItem = sourceScheduledItem;
            ScheduledFormatTemplate schedTemplate = targetScheduledItem as ScheduledFormatTemplate;
            FormatTemplateRegion matchingRegion =
                (string.IsNullOrEmpty(this.RegionId) || schedTemplate == null
                    ? null
                    : schedTemplate.Template.RegionById(new Guid(this.RegionId)));
            return GesturePrefix + this.DescribePopupBehavior(matchingRegion == null ? null : matchingRegion.Name);
        }

        #endregion

        #region ILevel Members

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);
                PopupDirectoryListClickBehavior behavior = (PopupDirectoryListClickBehavior)source;
                this.Path = behavior.Path;
                this.RegionId = behavior.RegionId;
                // When cloning, patterns are copied through CloneEnumerable into a new list;
                // otherwise the source's list object is handed to the setter.
                this.SearchPatterns = this.Cloning ? new List<string>(this.CloneEnumerable(behavior.SearchPatterns))
                    : behavior.SearchPatterns;
                this.UpdateInterval = behavior.UpdateInterval;
            }
        }

        #endregion

        #region IPlaylistBehavior Members

        public override bool DeleteContent(string contentId)
        {
            return false;
        }

        #endregion

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;
            PopupDirectoryListClickBehavior that = (PopupDirectoryListClickBehavior)obj;
            if (this.Path == that.Path
                && this.UpdateInterval == that.UpdateInterval
                && this.RegionId == that.RegionId
                && this.SearchPatterns.Count == that.SearchPatterns.Count)
            {
                // Compared by position, so the same patterns in another order are not equal.
                for (int index = 0; index < this.SearchPatterns.Count; index++)
                {
                    if (this.SearchPatterns[index] != that.SearchPatterns[index])
                        return false;
                }
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Type-only hash keeps equal objects on equal hashes.
            return this.GetType().GetHashCode();
        }
    }
}
