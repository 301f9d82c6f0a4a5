/*
 * One rectangular band of an event list, with an optional background image URL and an ordered list
 * of free-form items. Bounds is written to XML directly and is also exposed as ";"-separated text
 * for external properties. The items are exposed as a live enumerable, as an array, and as a
 * helper object, and the helper is what XmlSerializer writes under "ItemData". Assign copies every
 * part, deep-copying the URL and items when Cloning. DependentPersistentItems hands the URL and
 * items on with the band.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ContentManager.Util;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    [Serializable]
    public class EventListBand : BaseLevel 
    {
        /// <summary>
        /// Starts empty (all zero) until bounds are assigned or parsed.
        /// </summary>
        private System.Drawing.Rectangle _bounds = System.Drawing.Rectangle.Empty;
        private System.Collections.Generic.IList<FreeFormItemData> _itemData = new List<FreeFormItemData>();
        private DynamicUrl _backgroundImageUrl;

        [XmlIgnore]
        public override bool NameSpecified
        {
            get { return false; }
        }

        public virtual System.Drawing.Rectangle Bounds
        {
            get { return _bounds; }
            set { _bounds = value; }
        }

        [XmlIgnore]
        [ExternalProperty("property_bounds")]
        public virtual string SerializableBounds
        {
            get
            {
                return Bounds.RectangleToText(";");
            }
            set
            {
                System.Drawing.Rectangle bounds = System.Drawing.Rectangle.Empty;
                // Text that does not parse leaves Bounds unchanged instead of resetting it.
                if (!value.TryRectangleFromText(";", out bounds)) return;
                Bounds = bounds;
            }
        }

        [ExternalProperty("property_backgroundLocation")]
        public virtual DynamicUrl BackgroundImageUrl
        {
            get { return _backgroundImageUrl; }
            set
            {
                this.ProcessChange(ref _backgroundImageUrl, value);
            }
        }

        [ExternalProperty("property_itemData")]
        [XmlIgnore]
        public virtual IEnumerable<FreeFormItemData> ItemData
        {
            get
            {
                // Returns the backing list itself, so callers see later changes to it.
                return _itemData;
            }
            set
            {
                this.ReplaceMineWithTheirs(_itemData, value);
            }
        }

        [XmlIgnore]
        public virtual FreeFormItemData[] SerializableItemData
        {
            get
            {
                return ItemData.ToArray();
            }
            set
            {
                // Replaces the backing list with a new List copied from the array. A null array
                // makes the List constructor throw.
                _itemData = new List<FreeFormItemData>(value);
            }
        }

        [XmlElement("ItemData")]
        public FreeFormItemDataSerializingHelper ItemHelper
        {
            get
            {
                // The XML read path: the items array is wrapped in the helper that XmlSerializer
                // writes as "ItemData".
                return FreeFormItemDataSerializingHelper.GetFreeFormData(
                    SerializableItemData);
            }
            set
            {
                // The XML write path: the helper is unwrapped and the result replaces the item
                // list through SerializableItemData.
                SerializableItemData = FreeFormItemDataSerializingHelper.SetFreeFormData(value).ToArray();
            }
        }

        public virtual void SetHeight(int value)
        {
            // Rectangle is a struct, so the height is changed on the field. Setting Height through
            // the Bounds property would only touch a copy, and C# rejects that.
            _bounds.Height = value;
        }

        public override bool Equals(object obj)
        {
            var otherAsFreeForm = obj as EventListBand;
            if (otherAsFreeForm == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            // ObjectEquals tolerates a null background URL on either side. Item comparison is
            // positional, so the same items in a different order are unequal.
            return this.Bounds.Equals(otherAsFreeForm.Bounds) &&
                this.BackgroundImageUrl.ObjectEquals(otherAsFreeForm.BackgroundImageUrl) &&
                this.ItemData.ListEquals(otherAsFreeForm.ItemData);
        }

        public override int GetHashCode()
        {
            return this.Bounds.GetHashCode() ^
                this.BackgroundImageUrl.ObjectGetHashCode() ^ 
                this.ItemData.ListGetHashCode();
        }

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);

                var sourceAsBand = (EventListBand)source;
                this.Bounds = sourceAsBand.Bounds;
                // When Cloning, the URL and the items are copied rather than shared with the
                // source band.
                BackgroundImageUrl = this.Cloning ? this.Clone(sourceAsBand.BackgroundImageUrl) : sourceAsBand.BackgroundImageUrl;
                ItemData = this.Cloning ? this.CloneEnumerable(sourceAsBand.ItemData) : sourceAsBand.ItemData;
            }
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Starts from the base class's dependents, adds the background URL only when it is
                // set, then adds every item.
                var dependentItems = new List<ILevel>(base.DependentPersistentItems);

                if (BackgroundImageUrl != null)
                {
                    dependentItems.Add(BackgroundImageUrl);
                }

                dependentItems.AddRange(ItemData);

                return dependentItems;
            }
        }
    }
}
