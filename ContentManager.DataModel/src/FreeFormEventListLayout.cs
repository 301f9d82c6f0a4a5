/*
 * An event list layout whose items are free-form item data arranged in bands. It filters the base
 * ItemData down to FreeFormItemData, keeps a separate list of highlighted items, and exposes both
 * lists through serializer helpers. Band size and gap are plain values. The transverse layout
 * behavior replaces a legacy MultiColumn flag, and HasMigratedMultiColumn decides which of the two
 * the setters honor. Assign copies all of this and keeps the source's migration state.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using CommonShared;
using ContentManager.DataModel;
using ContentManager.Util;
using System.Linq;

namespace ContentManager.DataModel
{
    public class FreeFormEventListLayout : EventListLayout
    {
        #region Non-generated Code

        [XmlIgnore]
        public InteractiveClickBehavior[] TranslatedClickBehaviors;

        private IList<FreeFormItemData> _highlightedItemData = new List<FreeFormItemData>();
        /// <summary>
        /// The defaults are bands 24 high and 400 wide, with a gap of 0.
        /// </summary>
        private int _bandHeight = 24;
        private int _bandWidth = 400;
        private int _bandGapHeight;
        private LiveDataBandTransverseLayoutBehavior _bandTransverseLayoutBehavior;

        [XmlIgnore]
        public virtual IList<FreeFormItemData> FieldData {
            get {
                // A new list is built on every read, and any ItemData entry that is not a
                // FreeFormItemData is skipped. Adding to the returned list does not change
                // ItemData.
                var l = new List<FreeFormItemData>();
                foreach (var fd in ItemData) {
                    if (fd is FreeFormItemData f) {
                        l.Add(f);
                    }
                }
                return l;
            }
            set {
                IList<FieldData> l = new List<FieldData>();
                // A null value sets ItemData to an empty list rather than storing null.
                if (value != null) {
                    foreach (var ffid in value) {
                        l.Add(ffid);
                    }
                }

                ItemData = l;
            }
        }

        [XmlIgnore]
        public virtual FreeFormItemData[] ItemDataArray {
            get => new List<FreeFormItemData>(FieldData).ToArray();
            set => FieldData = new List<FreeFormItemData>(value);
        }

        protected internal override void ResolveFromVariables(IPlayerContext context)
        {
            // The base resolves its own members first. The highlighted items are passed in
            // separately, since they are kept outside ItemData.
            base.ResolveFromVariables(context);

            // dynamic urls
            ResolveFieldCollectionFromVariables(HighlightedItemData, context);
        }

        /// <summary>
        /// Used by the data serializer to create data in a serializer-friendly way. Should not be used externally.
        /// </summary>
        [XmlElement("ItemData")]
        public FreeFormItemDataSerializingHelper ItemHelper {
            // Serialized under the element name ItemData, so the XML keeps that name even though
            // the data comes from FieldData.
            get => FreeFormItemDataSerializingHelper.GetFreeFormData(FieldData);
            set => FieldData = FreeFormItemDataSerializingHelper.SetFreeFormData(value).ToArray();
        }

        [XmlIgnore]
        public virtual IEnumerable<FreeFormItemData> HighlightedItemData {
            get => _highlightedItemData;
            // The setter passes the existing list and the new value to ReplaceMineWithTheirs and
            // never assigns the field. The field keeps pointing at the same list object.
            set => ReplaceMineWithTheirs(_highlightedItemData, value);
        }

        [ExternalProperty("property_multiHighlightEnabled")]
        public virtual Boolean MultiHighlightEnabled { get; set; }

        [XmlIgnore]
        public virtual FreeFormItemData[] SerializableHighlightedItemData {
            // Both directions copy, so changing the array after a read does not touch the
            // highlighted items.
            get => new List<FreeFormItemData>(HighlightedItemData).ToArray();
            set => HighlightedItemData = new List<FreeFormItemData>(value);
        }

        [XmlElement("HighlightedItemData")]
        public FreeFormItemDataSerializingHelper HighlightHelper {
            get => FreeFormItemDataSerializingHelper.GetFreeFormData(SerializableHighlightedItemData);
            set => HighlightedItemData = FreeFormItemDataSerializingHelper.SetFreeFormData(value);
        }

        ///<summary>
        /// Collection serialize helper
        ///</summary>
        public virtual MiscUtilityFunctions.SerializingXmlItemHelper ClickBehaviors { get; set; }

        [ExternalProperty("property_bandHeight")]
        public virtual Int32 BandHeight {
            get => _bandHeight;
            set => _bandHeight = value;
        }

        [ExternalProperty("property_bandWidth")]
        public virtual Int32 BandWidth {
            get => _bandWidth;
            set => _bandWidth = value;
        }

        [ExternalProperty("property_bandGap")]
        public virtual Int32 BandGapHeight {
            get => _bandGapHeight;
            set => _bandGapHeight = value;
        }

        /// <summary>
        /// A legacy property kept for compatibility with the older multi-column setting.
        /// If HasMigratedMultiColumn is false, the setter translates
        /// true to a designed-size tile layout and false to a stretch-to-width layout.
        /// </summary>
        public virtual Boolean MultiColumn {
            // Reads as true only for DesignedSizeTile; StretchToWidth and any other behavior read
            // as false.
            get => BandTransverseLayoutBehavior == LiveDataBandTransverseLayoutBehavior.DesignedSizeTile;
            set {
                // The BandTransverseLayoutBehavior setter also sets HasMigratedMultiColumn, so
                // only the first MultiColumn write on an unmigrated layout takes effect. On a
                // fresh layout, true gives DesignedSizeTile, and a later false is ignored.
                if (!HasMigratedMultiColumn) {
                    BandTransverseLayoutBehavior = value ? LiveDataBandTransverseLayoutBehavior.DesignedSizeTile : LiveDataBandTransverseLayoutBehavior.StretchToWidth;
                }
            }
        }

        /// <summary>
        /// Whether BandTransverseLayoutBehavior has been set directly.
        /// While false, the legacy MultiColumn setting is still honored.
        /// </summary>
        public virtual Boolean HasMigratedMultiColumn { get; set; }

        /// <summary>
        /// Behavior for whether bands will fit to the width, or maintain their aspect ratios based on height (if appropriate)
        /// </summary>
        /// <remarks>for backwards compatibility this maps to OLDS "MultiColumn" in the data model</remarks>
        [ExternalProperty("property_transverseLayoutBehavior")]
        public virtual LiveDataBandTransverseLayoutBehavior BandTransverseLayoutBehavior {
            get => _bandTransverseLayoutBehavior;
            set {
                // Any direct write, even of the current value, marks the layout as migrated.
                _bandTransverseLayoutBehavior = value;
                HasMigratedMultiColumn = true;
            }
        }



        #region Assign and Copy Stuff

        public override void Assign(Object source)
        {
            if (this == source) {
                return;
            }

            base.Assign(source);
            var temp = (FreeFormEventListLayout)source;

            // When cloning, the highlighted items are copied; otherwise both layouts take the same
            // items.
            HighlightedItemData =
                Cloning ?
                CloneEnumerable(temp.HighlightedItemData) :
                temp.HighlightedItemData;
            MultiHighlightEnabled = temp.MultiHighlightEnabled;
            BandHeight = temp.BandHeight;
            BandWidth = temp.BandWidth;
            BandGapHeight = temp.BandGapHeight;
            // A Single control to rule them all
            if (temp.HasMigratedMultiColumn) {
                BandTransverseLayoutBehavior = temp.BandTransverseLayoutBehavior;
            } else {
                // If this layout is already migrated, this write is ignored and its behavior stays
                // as it was. Otherwise the write sets the behavior and turns the flag on, which
                // the next line clears again so that the copy reports unmigrated like its source.
                MultiColumn = temp.MultiColumn;
                HasMigratedMultiColumn = false;
            }
        }

        #endregion

        #region Misc helper methods

        public override string ToString()
        {
            var items = FieldData;

            // Each item is shown through its own ToString. Two field items named Name and Price
            // give "Free-form layout: Name, Price", and an empty layout gives "Free-form layout:
            // no dynamic items".
            var text = items.Any() ? String.Join(", ", items) : "no dynamic items";
            return "Free-form layout: " + text;
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                List<ILevel> rval = new List<ILevel>(base.DependentPersistentItems);
                // Only the highlighted items are added here; the FieldData items are not.
                rval.AddRange(HighlightedItemData);
                return rval;
            }
        }

        #endregion

        #endregion
    }
}
