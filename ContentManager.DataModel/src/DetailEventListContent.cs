/*
 * Defines an event-list content item whose only extra state is a single Join; everything else
 * comes from EventListContent. Most overrides just forward to the base member and add XmlIgnore,
 * so the XML serializer leaves those members out for this type. The Specified properties return
 * fixed answers. The Join takes part in persistence through DependentPersistentItems and in
 * copying through Assign.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel.Apps;
using ContentManager.Util;
using System.Collections;
using System.ComponentModel;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Represents a join between two table sources.
    /// </summary>
    public class DetailEventListContent: EventListContent, ISubContent
    {
        /// <summary>
        /// The override only forwards to the base; its purpose is the XmlIgnore attribute, which
        /// keeps bar code text out of this type's XML.
        /// </summary>
        [XmlIgnore]
        public override string BarCodesText { get { return base.BarCodesText; } set { base.BarCodesText = value; } }
        public override bool IsBarCodeRegularExpression { get { return base.IsBarCodeRegularExpression; } set { base.IsBarCodeRegularExpression = value; } }

        private Join _join;
        /// <summary>
        /// Ids of the components that comprise the detail content item.
        /// </summary>
        [ExternalProperty("property_join")]
        public virtual Join Join
        {
            get { return _join; }
            // Every assignment goes through ProcessChange with the name "Join" instead of writing
            // the field directly, including the assignment made in Assign.
            set { ProcessChange(ref _join, value, "Join", Changed); }
        }


        //Unused/"hidden" properties
        public override string Name { get { return base.Name; } set { base.Name = value; } }
        public override string Description { get { return base.Description; } set { base.Description = value; } }
        /// <summary>
        /// From here down, each override forwards to the base member and adds XmlIgnore, so these
        /// values are neither written nor read as XML for this type. Name and Description above
        /// carry no such attribute.
        /// </summary>
        [XmlIgnore]
        public override IEnumerable<DynamicUrl> AdditionalResources { get { return base.AdditionalResources; } set { base.AdditionalResources = value; } }
        [XmlIgnore]
        public override TimeSpan Duration { get { return base.Duration; } set { base.Duration = value; } }
        [XmlIgnore]
        public override bool UseExactDuration { get { return base.UseExactDuration; } set { base.UseExactDuration = value; } }
        [XmlIgnore]
        public override string DurationVariableName { get { return base.DurationVariableName; } set { base.DurationVariableName = value; } }
        [XmlIgnore]
        public override bool UsePageDuration { get { return base.UsePageDuration; } set { base.UsePageDuration = value; } }
        [XmlIgnore]
        public override TimeSpan PageDuration { get { return base.PageDuration; } set { base.PageDuration = value; } }
        [XmlIgnore]
        public override Guid Advertiser { get { return base.Advertiser; } set { base.Advertiser = value; } }
        [XmlIgnore]
        public override bool IsLogged { get { return base.IsLogged; } set { base.IsLogged = value; } }





        /// <summary>
        /// Returns false whatever the item's state.
        /// </summary>
        public override bool WorkflowStatusSpecified
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Indicate whether OriginalItem is specified
        /// </summary>
        public override bool IsOriginalItemSpecified
        {
            // Unlike WorkflowStatusSpecified, this and the next two properties report true for
            // every instance.
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Indicate whether RelatedItemId is specified
        /// </summary>
        public override bool RelatedItemIdSpecified
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Can be overrided if the specific data model class has contents
        /// pieces that require "lite" schemes.  Indicate whether WorkflowInfo is specified
        /// </summary>
        public override bool WorkflowInfoSpecified
        {
            get
            {
                return true;
            }
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // The base list is copied rather than appended to, so the base collection is left
                // unchanged. A null Join is skipped, and the result then has the same count as the
                // base list.
                var list = new List<ILevel>(base.DependentPersistentItems);
                if (Join != null)
                {
                    list.Add(Join);
                }

                return list;
            }
        }
        
        public override void Assign(object source)
        {
            // Self-assignment returns before the base copy runs.
            if (this == source)
            {
                return;
            }

            base.Assign(source);

            // For any other source type this cast throws InvalidCastException, but only after
            // base.Assign has already copied the inherited members.
            var other = (DetailEventListContent)source;
            // When Cloning is set, Clone produces a separate Join so the two items stop sharing
            // it; otherwise both items reference the same Join instance.
            Join = Cloning ? Clone(other.Join) : other.Join;
        }
    }
}
