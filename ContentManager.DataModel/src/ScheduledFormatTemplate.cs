/*
 * Scheduled entry whose content is a format template. It resolves that content through the lookup
 * helper's FindTemplate and takes deserialized regions in as child content. It also redirects a
 * Channel parent to that channel's Playlist. Its conflict check extends the base result by
 * flagging a conflict as ignore-only when the other copy's children differ.
 */
using System;
namespace ContentManager.DataModel
{
	using System.Xml.Serialization;
	using ContentManager.DataModel;
	using static global::Logging;

    [Serializable()]
    public class ScheduledFormatTemplate : ScheduledContent
    {
        public virtual FormatTemplate Template
        { 
            // The as-cast yields null when Content is missing or is not a FormatTemplate.
            get { return this.Content as FormatTemplate; }
        }

        protected override void AssignContentFromId(IEntityLookupHelper data, Guid contentId)
        {
            this.Content = data.FindTemplate(contentId);
        }

        [XmlArray("Regions")]
        public virtual ScheduledFormatTemplateRegion[] SerializableRegions
        {
            get
            {
                // Returning null means the serializer writes no Regions element. Regions are only
                // consumed on load, through the setter.
                return null;
            }
            set
            {
                // Each deserialized region is attached as child content through AddContent, in
                // document order.
                foreach (ScheduledFormatTemplateRegion scheduledRegion in value)
                {
                    this.AddContent(scheduledRegion);
                }
            }
        }

        [XmlIgnore()]
        public override ILevel Parent
        {
            get
            {
                return base.Parent;
            }
            set
            {
                // A Channel is replaced by its Playlist and a Playlist is kept as it is. Any other
                // value, null included, is ignored and leaves Parent unchanged.
                if (value is Channel)
                {
                    base.Parent = ((Channel)value).Playlist;
                }
                else if (value is Playlist)
                {
                    base.Parent = value;
                }
            }
        }

        #region ExternallyReferencedLevel

        public override bool IsInConflict(ExternallyReferencedLevel dbNode, out bool ignoreOnly)
        {
            ignoreOnly = false;

            bool result = base.IsInConflict(dbNode, out ignoreOnly);
            if (result)
            {
                var scheduledTemplate = dbNode as ScheduledFormatTemplate;
                if (scheduledTemplate != null)
                {
                    // Children are compared by UniqueId. When the two child lists differ, the
                    // conflict becomes ignore-only. If dbNode is not a ScheduledFormatTemplate,
                    // the base's ignoreOnly stands.
                    ignoreOnly = !EqualsHelpers.ListEquals(ScheduledContents, scheduledTemplate.ScheduledContents, (x, y) => x.UniqueId == y.UniqueId);
                    if (ignoreOnly)
                    {
                        Logger.Info($"Logging ignore-only conflict for a dirty scheduled item '{dbNode}' whose set of children were changed by another user.");
                    }
                }

            }

            return result;
        }
        #endregion
    }
}
