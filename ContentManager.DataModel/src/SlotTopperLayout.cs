/*
 * Holds a slot topper layout as a change-tracked data model item: an optional background URL, an
 * ordered list of progressive meters and an ordered list of header free-form items. Each list
 * lives in one private list field that the shown code never reassigns; the public enumerable
 * setters hand new items to ReplaceMineWithTheirs, and the array properties copy to and from those
 * enumerables so XML serialization works on plain arrays. The add methods insert only items not
 * already present and record the change, Assign copies or clones everything from another layout,
 * and Urls and DependentPersistentItems expose the background and the list items to the base
 * class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    [Serializable]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class SlotTopperLayout : BaseLevel
    {
        /// <summary>
        /// Linked slot topper content; [XmlIgnore] keeps it out of the XML output, and this class's
        /// Assign does not copy it.
        /// </summary>
        private SlotTopperContent _slotTopperContent;

        // subelements
        private DynamicUrl _background = new DynamicUrl(DeploymentBehavior.CopySource);
        private IList<ProgressiveMeterData> _progressives = new List<ProgressiveMeterData>();
        private IList<FreeFormItemData> _headerItemData = new List<FreeFormItemData>();

        public override Guid UniqueId
        {
            get
            {
                return base.UniqueId;
            }

            set
            {
                base.UniqueId = value;
            }
        }

        [XmlIgnore]
        public virtual SlotTopperContent SlotTopperContent
        {
            get
            {
                return _slotTopperContent;
            }

            set
            {
                _slotTopperContent = value;
            }
        }

        #region Progressives

        /// <summary>
        /// XML view of the meter list: the getter returns a fresh array copy, so changing that
        /// array leaves the layout untouched, and the setter routes through Progressives so
        /// deserialized items land in the existing list.
        /// </summary>
        [XmlArray("Progressives")]
        public virtual ProgressiveMeterData[] SerializableProgressives
        {
            get
            {
                return new List<ProgressiveMeterData>(Progressives).ToArray();
            }

            set
            {
                Progressives = new List<ProgressiveMeterData>(value);
            }
        }

        [XmlIgnore]
        public virtual IEnumerable<ProgressiveMeterData> Progressives
        {
            get
            {
                return _progressives;
            }

            protected internal set
            {
                this.ReplaceMineWithTheirs(_progressives, value);
            }
        }

        /// <summary>
        /// Appends by inserting at the current count, so it shares the duplicate check and change
        /// mark of the indexed overload.
        /// </summary>
        public virtual void AddProgressiveMeter(ProgressiveMeterData data)
        {
            AddProgressiveMeter(_progressives.Count, data);
        }

        public virtual void AddProgressiveMeter(int index, ProgressiveMeterData data)
        {
            // Contains uses the items' equality, so an equal meter already in the list makes the
            // call do nothing and records no change; index must lie between 0 and Count or Insert
            // throws ArgumentOutOfRangeException.
            if (!_progressives.Contains(data))
            {
                _progressives.Insert(index, data);
                MarkChanged("Progressives");
            }
        }
        #endregion

        #region Background

        public virtual DynamicUrl Background
        {
            get
            {
                return _background;
            }

            set
            {
                ProcessChange(ref _background, value, "Background image", Changed);
            }
        }
        #endregion

        #region Header Item List

        /// <summary>
        /// Same copy-in, copy-out pattern as SerializableProgressives, for the header items.
        /// </summary>
        [XmlArray("HeaderItemData")]
        public virtual FreeFormItemData[] SerializableHeaderItemData
        {
            get
            {
                return new List<FreeFormItemData>(HeaderItemData).ToArray();
            }

            set
            {
                HeaderItemData = new List<FreeFormItemData>(value);
            }
        }

        [XmlIgnore]
        public virtual IEnumerable<FreeFormItemData> HeaderItemData
        {
            get
            {
                return _headerItemData;
            }

            protected internal set
            {
                this.ReplaceMineWithTheirs(_headerItemData, value);
            }
        }

        public virtual void AddHeaderItemData(FreeFormItemData data)
        {
            AddHeaderItemData(_headerItemData.Count, data);
        }

        public virtual void AddHeaderItemData(int index, FreeFormItemData data)
        {
            // Same duplicate rule as AddProgressiveMeter: an equal item already present means no
            // insert and no change record.
            if (!_headerItemData.Contains(data))
            {
                _headerItemData.Insert(index, data);
                MarkChanged("Header item data");
            }
        }
        #endregion
        /// <summary>
        /// Brief description of this Layout instance.
        /// </summary>
        public override string ToString()
        {
            // Example: one meter gives Layout: 1 meter, while zero or three give Layout: 0 meters
            // and Layout: 3 meters.
            string meterString = (_progressives.Count == 1 ? "meter" : "meters");
            return "Layout: " + _progressives.Count + " " + meterString;
        }
        public override ICollection<DynamicUrl> Urls
        {
            get
            {
                // Adds the background to whatever collection the base returns, so callers get the
                // base URLs plus this one when it is set.
                ICollection<DynamicUrl> urls = base.Urls;
                if (Background != null)
                {
                    urls.Add(Background);
                }
                return urls;
            }
        }
        
        public override void Assign(object source)
        {
            if (!ReferenceEquals(this, source))
            {
                base.Assign(source);
                var other = (SlotTopperLayout)source;
                // When Cloning is set, the lists and background are deep copied; otherwise this
                // layout ends up sharing the other layout's item instances.
                Progressives = Cloning
                           ? CloneEnumerable<ProgressiveMeterData>(other.Progressives)
                           : other.Progressives;
                Background = Cloning ? Clone(other.Background) : other.Background;
                HeaderItemData = Cloning ? CloneEnumerable<FreeFormItemData>(other.HeaderItemData) : other.HeaderItemData;
            }
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Order is base items, background, header items, then progressives; a null
                // background is skipped.
                List<ILevel> ci = new List<ILevel>(base.DependentPersistentItems);
                if (Background != null)
                {
                    ci.Add(Background);
                }
                ci.AddRange(HeaderItemData);
                ci.AddRange(Progressives);
                return ci;
            }
        }
    }
}
