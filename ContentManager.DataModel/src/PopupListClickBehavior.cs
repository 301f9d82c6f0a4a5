/*
 * Describes a list-click behavior that pops up a fixed list of content addresses, each naming
 * content and the region to play it in. The address list is the only state here. It can be
 * remapped to another playlist, added to by insert, or trimmed by deleting a content or region id.
 * It is also exposed as an array for XML and compared in order. Descriptions take the region from
 * the first address only.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    public class PopupListClickBehavior : ListClickBehavior
    {
        private IList<ContentAddress> _addresses = new List<ContentAddress>();

        public override bool AdjustReferences(IDataLookupHelper dataHelper, ScheduledContent sourceNode, Playlist sourcePlaylist, Playlist targetPlaylist)
        {
            // Builds a fresh list and then replaces Addresses with it. Any address for which
            // CreateAdjustedAddress returns null is dropped, so three addresses with one
            // unresolved leave two.
            IList<ContentAddress> adjustedAddresses = new List<ContentAddress>(this._addresses.Count);
            foreach (ContentAddress address in this._addresses)
            {
                ContentAddress adjustedAddress = this.CreateAdjustedAddress(dataHelper, sourcePlaylist, address);
                if (adjustedAddress != null)
                    adjustedAddresses.Add(adjustedAddress);
            }
            this.Addresses = adjustedAddresses;
            return true;
        }

        #region Properties

        [ExternalProperty("property_contentAddresses")]
        [XmlIgnore]
        public virtual IEnumerable<ContentAddress> Addresses
        {
            get { return _addresses; }
            set { ReplaceMineWithTheirs(_addresses, value); }
        }

        public virtual void AddContentAddress(ContentAddress data)
        {
            this.AddContentAddress(_addresses.Count, data);
        }

        public virtual void AddContentAddress(int index, ContentAddress data)
        {
            // An address already present by ContentAddress.Equals is skipped silently; index must
            // lie within 0..Count or Insert throws ArgumentOutOfRangeException.
            if (!_addresses.Contains(data))
                _addresses.Insert(index, data);
        }

        [XmlArray("Addresses")]
        public virtual ContentAddress[] SerializableAddresses
        {
            get
            {
                // Copy of the list for the serializer; the setter routes back through Addresses.
                return new List<ContentAddress>(this.Addresses).ToArray();
            }
            set
            {
                this.Addresses = new List<ContentAddress>(value);
            }
        }

        #endregion

        #region DataLookupHelper

        private string DescribePopupBehavior(string regionName)
        {
            int cnt = _addresses.Count;
            // The count check comes first, so an empty list reports no items even when no region
            // is known.
            if (cnt == 0)
                return "No items to play";
            ContentAddress address = _addresses[0];
            if (string.IsNullOrEmpty(regionName))
                return "Scheduled template region invalid";
            // Example: 3 addresses in region 'Main' give "Pop up list with 3 items to play in
            // region 'Main'", while 1 address gives "1 item".
            string items = cnt == 1 ? "item" : "items";
            return string.Format("Pop up list with {0} {2} to play in region '{1}'", cnt, regionName, items);
        }

        public override string ToString(IDataLookupHelper dataHelper)
        {
            string regionName = string.Empty;
            // Only the first address's region is named, and its RegionId must parse as a GUID when
            // non-empty.
            if (this._addresses.Count > 0)
                regionName = string.IsNullOrEmpty(this._addresses[0].RegionId) ? string.Empty : this.FindRegionName(dataHelper, new Guid(this._addresses[0].RegionId));
            return GesturePrefix + this.DescribePopupBehavior(regionName);
        }

        public override string ToString()
        {
            string regionName = string.Empty;
            // Uses the raw region id as the name, with no lookup.
            if (this._addresses.Count > 0)
                regionName = this._addresses[0].RegionId;
            return GesturePrefix + this.DescribePopupBehavior(regionName);
        }

        public override string ToString(ScheduledContent sourceScheduledItem, ScheduledContent targetScheduledItem)
        {
            if (targetScheduledItem == null)
                targetScheduledItem = sourceScheduledItem;
            string regionName = string.Empty;
            if (this._addresses.Count > 0 && targetScheduledItem != null)
            {
                var regionId = this._addresses[0].RegionId;
                // Compares against ContentUniqueId.ToString(), an exact string match with the
                // lowercase hyphenated GUID form. If several children match, the last one's name
                // wins; no match leaves the invalid-region text.
                foreach (ScheduledContent schContent in targetScheduledItem.ScheduledContents)
                {
                    if (regionId == schContent.ContentUniqueId.ToString())
                        regionName = schContent.Name;
                }
            }
            return GesturePrefix + this.DescribePopupBehavior(regionName);
        }

        #endregion

        #region ILevel Members

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);
                PopupListClickBehavior behavior = (PopupListClickBehavior)source;
                this.Addresses = this.Cloning ? this.CloneEnumerable(behavior.Addresses) : behavior.Addresses;
            }
        }

        #endregion

        #region IPlaylistBehavior Members

        public override bool DeleteContent(string contentId)
        {
            // Matches are collected first and removed afterwards because Addresses is the same
            // list being enumerated, and removing inside that foreach would throw. An address
            // matches on either its content id or its region id.
            IList<ContentAddress> toDelete = new List<ContentAddress>();
            foreach (ContentAddress each in this.Addresses)
            {
                if (each.ContentId == contentId || each.RegionId == contentId)
                {
                    toDelete.Add(each);
                }
            }
            foreach (ContentAddress each in toDelete)
            {
                _addresses.Remove(each);
            }
            // Returns false even after removing addresses.
            return false;
        }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;
            PopupListClickBehavior that = (PopupListClickBehavior)obj;
            if (this._addresses.Count == that._addresses.Count)
            {
                for (int index = 0; index < this._addresses.Count; index++)
                {
                    // Order-sensitive: the same addresses in a different order compare unequal.
                    if (!this._addresses[index].Equals(that._addresses[index]))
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


        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Each address is added after the base's items.
                List<ILevel> items = new List<ILevel>(base.DependentPersistentItems);
                items.AddRange(this.Addresses);
                return items;
            }
        }

        #endregion
    }
}
