/*
 * Scheduled entry for a format template region. It resolves content through FindRegion and tracks
 * whether the region follows its parent's recurrences or keeps its own. It checks each child's
 * content against the region and collects expired items from its children. Assign also copies the
 * inheritance flag.
 */
using System;
namespace ContentManager.DataModel
{
	using System.Collections.Generic;
	using System.Xml.Serialization;
	using ContentManager.DataModel;

    [Serializable()]
    public class ScheduledFormatTemplateRegion : ScheduledContent
    {
        public virtual FormatTemplateRegion Region
        {
            get
            {
                FormatTemplateRegion result = null;
                Content content = this.Content;
                // The is-check is already false for null. Any non-region content yields null.
                if ((null != content) && (content is FormatTemplateRegion))
                {
                    result = (FormatTemplateRegion)content;
                }
                return result;
            }
        }

        protected override void AssignContentFromId(IEntityLookupHelper data, Guid contentId)
        {
            this.Content = data.FindRegion(contentId);
        }

        /// <summary>
        /// Defaults to true, so a new region follows its parent's recurrences until
        /// UseIndividualRecurrences is called.
        /// </summary>
        private bool _inheritRecurrences = true;
        public virtual bool InheritRecurrences
        {
            get { return _inheritRecurrences; }
            set { _inheritRecurrences = value; }
        }

        public virtual void UseParentRecurrences()
        {
            // This only flips the flag. Any individual recurrences already stored are not cleared,
            // and no change is marked.
            this.InheritRecurrences = true;
        }

        public virtual void UseIndividualRecurrences(IList<Recurrence> value)
        {
            // The recurrences are replaced first, then the flag is cleared, then the change is
            // marked under "Recurrences" so change tracking records the switch.
            this.ReplaceRecurrences(value);
            _inheritRecurrences = false;
            this.MarkChanged("Recurrences");
        }

        public virtual void CheckAllContent(IDataLookupHelper dataHelper)
        {
            foreach (ScheduledContent scheduledContent in ScheduledContents)
            {
                // Every child's content is checked against this entry's own Region, not against
                // anything on the child.
                Region.CheckContent(dataHelper, scheduledContent.Content);
            }
        }

        public override void AddExpiredScheduledContent(DateTime expireDate, IList<ScheduledContent> expiredContent)
        {
            // This does not call the base implementation. Expiry is gathered only from the
            // children, each adding to the shared expiredContent list.
            foreach(ScheduledContent scheduledContent in ScheduledContents)
             {
                scheduledContent.AddExpiredScheduledContent(expireDate, expiredContent);
             }
        }


        #region ILevel Members

        public override void Assign(object source)
        {
            if (!object.ReferenceEquals(this, source))
            {
                base.Assign(source);
                // The cast requires source to be a ScheduledFormatTemplateRegion. Otherwise it
                // throws after base.Assign has already run.
                this.InheritRecurrences = ((ScheduledFormatTemplateRegion)source).InheritRecurrences;
            }
        }

        #endregion
    }
}
