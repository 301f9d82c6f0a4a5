using System;
using System.Collections.Generic;
using System.Drawing;
using ContentManager.Util;
using sl = ContentManager.Util.Forms;
using System.Xml.Serialization;
using System.Linq;

namespace ContentManager.DataModel
{
    /// <summary>
    /// This class is used to define a single layout in a twitter list.  It, holds a title, items organized in various manners, and a background.
    /// </summary>
    [Serializable]
    public class ClockLayout : BaseLevel
    {
        #region Properties

        /// <summary>
        /// Holds the value for ListItemLayouts, which is a collection of format lists that handle the "pages" of the list.
        /// </summary>
        protected IList<FreeFormItemData> _itemData = new List<FreeFormItemData>();

        /// <summary>
        /// Holds the value for Background, which is the url to the image used for the list background image.
        /// </summary>
        DynamicUrl _background = new DynamicUrl(DeploymentBehavior.CopySource);

        /// <summary>
        /// Holds the value for BackColor property.
        /// </summary>
        Color _backColor = Color.Transparent;

        /// <summary>
        /// Holds the value for the parent channel content for the clock.
        /// </summary>
        ClockContent _clockContent = null;


        /// <summary>
        /// Gets/sets the parent clock content.  This is needed to propagate the IsNew properly as this level doesn't have a UI to edit it.
        /// </summary>
        [XmlIgnore]
        public virtual ClockContent ClockContent
        {
            get { return _clockContent; }
            set { _clockContent = value; }
        }

        /// <summary>
        /// This does not need to be serialized because I've guaranteed uniqueness between BaseLevels and the UniqueId serializes the name for us.
        /// </summary>
        [XmlIgnore]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }
        /// <summary>
        /// Gets/sets the unique id.
        /// </summary>
        public override Guid UniqueId
        {
            get { return base.UniqueId; }
            set { base.UniqueId = value; }
        }
        /// <summary>
        /// Gets/sets the FreeFormItemData.
        /// </summary>
        [ExternalProperty("property_itemData")]
        [XmlIgnore]
        public virtual IEnumerable<FreeFormItemData> ItemData
        {
            get { return _itemData; }
            set { ProcessListChange(_itemData, value, "Layout items"); }
        }
        /// <summary>
        /// Gets/sets the Layouts used to render the list in Serializable form.
        /// </summary>
        [XmlIgnore]
        public virtual FreeFormItemData[] SerializableItemData
        {
            // Each read builds a new array, so changes to it do not reach _itemData.
            get { return new List<FreeFormItemData>(ItemData).ToArray(); }
            // The input is copied into a new list, and a null array throws ArgumentNullException
            // from the List constructor.
            set { ItemData = new List<FreeFormItemData>(value); }
        }

        /// <summary>
        /// A special serialization property that serializes the field data using the special serializing helper.
        /// </summary>
        [XmlElement("ItemData")]
        public FreeFormItemDataSerializingHelper ItemHelper
        {
            // This is the only item-data property written to XML, under the element name
            // "ItemData". ItemData and SerializableItemData are both XmlIgnore.
            get { return FreeFormItemDataSerializingHelper.GetFreeFormData(ItemData); }
            set { ItemData = FreeFormItemDataSerializingHelper.SetFreeFormData(value); }
        }

        /// <summary>
        /// Gets/sets the background of the list.
        /// </summary>
        [ExternalProperty("property_backgroundLocation")]
        public virtual DynamicUrl Background
        {
            get { return _background; }
            set { ProcessChange(ref _background, value, "Background"); }
        }
        /// <summary>
        /// Gets/sets the background color.
        /// </summary>
        [XmlIgnore]
        public virtual Color BackColor
        {
            get { return _backColor; }
            set { ProcessChange(ref _backColor, value, "Background color"); }
        }
        /// <summary>
        /// Gets/sets the background color to the HTML representation of the background color in tags.
        /// </summary>
        [ExternalProperty("property_backgroundColor")]
        public virtual String BackColorHtml
        {
            // BackColor itself is XmlIgnore, so the colour persists only through this text form.
            get { return sl.ColorToText(BackColor); }
            set { _backColor = sl.ColorFromText(value); }
        }
        #region Object Overrides

        /// <summary>
        /// Returns the X and Y of the position of the layout.
        /// </summary>
        /// <returns>The string representation of this object.</returns>
        public override string ToString()
        {
            // For example, 1 item gives "Layout: 1 field", while 0 or 3 items give "Layout: 0
            // fields" or "Layout: 3 fields".
            string plural = _itemData.Count == 1 ? "field" : "fields";
            return string.Format("Layout: {0} {1}", _itemData.Count, plural);
        }
        #endregion
        #endregion

        #region ILevel Interface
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
                // The order is base items, then the background, then each item, in ItemData order.
                List<ILevel> retval = new List<ILevel>(base.DependentPersistentItems);
                // A null background is skipped so the list holds no null entries.
                if (Background != null) retval.Add(Background);
                retval.AddRange(ItemData);
                return retval;
            }
        }

        /// <summary>
        /// This method assigns all shallow properties.
        /// </summary>
        /// <param name="source">The object to copy from.</param>
        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);

                ClockLayout trueSource = (ClockLayout)source;
                BackColor = trueSource.BackColor;
                // The parent clock reference is always shared and is never cloned, even when
                // Cloning.
                ClockContent = trueSource.ClockContent;
                // When Cloning, the background and the items are copied. Otherwise the target
                // shares the source's DynamicUrl and FreeFormItemData objects.
                Background = Cloning ? Clone(trueSource.Background) : trueSource.Background;
                ItemData = Cloning ? CloneEnumerable(trueSource.ItemData) : trueSource.ItemData;
            }
        }
        #endregion
    }
}
