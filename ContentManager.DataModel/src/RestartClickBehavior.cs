/*
 * A click behavior that restarts a sequence in one region, which it stores as the region's id in
 * string form. InitializeDefault takes the id from the scheduled content's parent region.
 * AdjustReferences reports whether that id still resolves through the data helper, and
 * DeleteContent reports whether a deleted content id is this one. The ToString overloads turn the
 * id into a region name for a description.
 */
using System;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Clicking restarts a playlist.
    /// </summary>
    public class RestartClickBehavior : InteractiveClickBehavior
    {        
        private String _regionId;
        /// <summary>
        /// When schContent is null or has no parent region, Region becomes the string form of
        /// Guid.Empty, not null. Later IsNullOrEmpty checks therefore pass, and that id is still
        /// parsed and looked up.
        /// </summary>
        public override void InitializeDefault(ScheduledContent schContent)
        {
            ScheduledFormatTemplateRegion reg = null; 
            if (null != schContent)
            {
                reg = schContent.FindParentRegion();
            }
            Region = ((reg == null) ? Guid.Empty : reg.ContentUniqueId).ToString();
        }
        
        public override bool AdjustReferences(
            IDataLookupHelper dataHelper,
            ScheduledContent sourceNode,
            Playlist sourcePlaylist,
            Playlist targetPlaylist)
        {
            bool updated = false;

            // A null or empty id skips the lookup. Any other string is parsed as a Guid, so a
            // string that is not a Guid throws here. The method returns true only when the region
            // is found, and it changes nothing itself.
            var region = String.IsNullOrEmpty(_regionId) ? null : dataHelper.FindRegion(new System.Guid(_regionId));
            if (region != null)
            {                
                updated = true;
            }

            return updated;
        }

        public RestartClickBehavior()
        {
        }

        public RestartClickBehavior(String regionId)
            : this()
        {
            Region = regionId;
        }

        /// <summary>
        /// This is an exact, case-sensitive string match against the stored region id.
        /// </summary>
        public override bool DeleteContent(String contentId)
        {
            return _regionId == contentId;
        }

        [ExternalProperty("property_regionId")]
        public virtual String Region
        {
            get
            {
                return _regionId;
            }
            set
            {
                _regionId = value;
            }
        }

        static String DescribeBehavior(String regionName)
        {
            // A null or empty name, such as an unmatched region, gives the invalid-target text
            // instead of a region label.
            return String.IsNullOrEmpty(regionName) ?
                "Behavior target invalid." :
                String.Format("Restart sequence in region '{0}'", regionName);
        }


        public override string ToString(IDataLookupHelper dataHelper)
        {
            String regionName = String.IsNullOrEmpty(Region) ? String.Empty : FindRegionName(dataHelper, new System.Guid(Region));
            return GesturePrefix + DescribeBehavior(regionName);
        }

        public override string ToString(ScheduledContent sourceScheduledItem, ScheduledContent targetScheduledItem)
        {
            // Only direct children are searched. Guid.ToString gives lowercase digits, so a Region
            // stored in another case finds no match and describes the target as invalid.
            if (targetScheduledItem == null) targetScheduledItem = sourceScheduledItem;

            String regionName = null;
            foreach (ScheduledContent child in targetScheduledItem.ScheduledContents)
            {
                if (Region == child.ContentUniqueId.ToString())
                {
                    regionName = child.Name;
                    break;
                }
            }

            return GesturePrefix + DescribeBehavior(regionName);
        }

        public override string ToString()
        {
            // This overload has no lookup, so it shows the raw id string where the others show a
            // name.
            return GesturePrefix + DescribeBehavior(Region);
        }

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);

                var original = (RestartClickBehavior)source;
                Region = original.Region;
            }
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj) && Region == ((RestartClickBehavior)obj).Region;
        }

        public override int GetHashCode()
        {
            // The hash depends only on the runtime type, so equal behaviors always share a hash
            // whatever their Region.
            return this.GetType().GetHashCode();
        }
    }
}
