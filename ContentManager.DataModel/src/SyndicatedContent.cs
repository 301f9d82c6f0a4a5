/*
 * Models feed-driven HTML content whose flags choose whether title, description and publication
 * date are shown, plus a publication date format. It downloads its source, defaults to one hour of
 * play, and re-declares several HtmlContent properties only to add [XmlIgnore], so they are left
 * out of its XML while still reading and writing the base values. An alternate content id is kept
 * in the base FindContent/SetContent store under the key Alternate, exposed as a string, and
 * remapped by UpdateReferences when ids change; Assign copies all of these from another instance.
 */
using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    public class SyndicatedContent : HtmlContent, IAlternateContentProvider
    {
        private bool _useTitle = true;
        private bool _useDescription;
        private bool _usePubDate;
        private string _pubDateFormat = String.Empty;
        private bool _forwardPlayBehaviors = true;

        public SyndicatedContent()
            : base(DeploymentBehavior.DownloadSource)
        {
        }

        /// <summary>
        /// By default, when we add a new piece of content or transfer one, use this default duration value.
        /// </summary>
        /// <remarks>If this needs to be used widely, then it should move to Content <inheritdoc/></remarks>
        public override TimeSpan DefaultDuration
        {
            get
            {
                return TimeSpan.FromHours(1);
            }
        }

        [ExternalProperty("property_useTitle")]
        public virtual bool UseTitle
        {
            get { return _useTitle; }
            set { ProcessChange(ref _useTitle, value, "Show title"); }
        }

        [ExternalProperty("property_useDescription")]
        public virtual bool UseDescription
        {
            get { return _useDescription; }
            set { ProcessChange(ref _useDescription, value, "Show description"); }
        }

        [ExternalProperty("property_usePublicationDate")]
        public virtual bool UsePubDate
        {
            get { return _usePubDate; }
            set { ProcessChange(ref _usePubDate, value, "Show publication date"); }
        }

        [ExternalProperty("property_publicationDateFormat")]
        public virtual string PubDateFormat
        {
            get { return _pubDateFormat; }
            set { ProcessChange(ref _pubDateFormat, value, "Publication date format"); }
        }

        /// <summary>
        /// This override and the six after it only delegate to the base; their one effect here is
        /// the [XmlIgnore] attribute, which drops these browser settings from this type's XML.
        /// </summary>
        [XmlIgnore]
        public override int DocumentShowDelay
        {
            get
            {
                return base.DocumentShowDelay;
            }
            
            set
            {
                base.DocumentShowDelay = value;
            }
        }

        [XmlIgnore]
        public override bool AllowPopups
        {
            get
            {
                return base.AllowPopups;
            }
            
            set
            {
                base.AllowPopups = value;
            }
        }

        [XmlIgnore]
        public override string ElementsToRemove
        {
            get
            {
                return base.ElementsToRemove;
            }
            
            set
            {
                base.ElementsToRemove = value;
            }
        }

        [XmlIgnore]
        public override bool UseBrowserBodySize
        {
            get { return base.UseBrowserBodySize; }
            set { base.UseBrowserBodySize = value; }
        }

        [XmlIgnore]
        public override System.Drawing.Size BrowserBodySize
        {
            get
            {
                return base.BrowserBodySize;
            }

            set
            {
                base.BrowserBodySize = value;
            }
        }

        [XmlIgnore]
        public override bool UseClipRectangle
        {
            get
            {
                return base.UseClipRectangle;
            }
            
            set
            {
                base.UseClipRectangle = value;
            }
        }

        [XmlIgnore]
        public override string SerializableClipRectangle
        {
            get
            {
                return base.SerializableClipRectangle;
            }
            
            set
            {
                base.SerializableClipRectangle = value;
            }
        }
        #region IAlternateContentProvider Members

        [ExternalProperty("property_alternateContent")]
        public virtual string AlternateContentUniqueId
        {
            get
            {
                var result = FindContent("Alternate");  // KEEP THIS NAME IN SYNC WITH FLASH CLIENT!
                // An empty Guid from the store is reported as null, never as the empty Guid's
                // text.
                return result == Guid.Empty ? null : result.ToString();
            }

            set
            {
                // The empty Guid's string form is treated like null, and nothing is stored when
                // the value equals the current one, so no change is recorded. Null or empty stores
                // the empty Guid; any other text must parse as a Guid or new Guid throws
                // FormatException.
                var v = value == Guid.Empty.ToString() ? null : value;
                if (v != AlternateContentUniqueId)
                {
                    SetContent("Alternate", string.IsNullOrEmpty(v) ? Guid.Empty : new Guid(v), "Alternate content");
                }
            }
        }

        public virtual bool ForwardPlayBehaviors
        {
            get { return _forwardPlayBehaviors; }
            set { ProcessChange(ref _forwardPlayBehaviors, value, "Forward play behaviors"); }
        }

        public virtual void UpdateReferences(System.Collections.Generic.IDictionary<Guid, Guid> idMapping)
        {
            Guid mapped;
            // A null or unparsable id makes TryParse fail and leaves the value alone; the same
            // variable then receives the mapped id. Example: alternate A with mapping A to B sets
            // the alternate to B; with no entry for A nothing changes.
            if (Guid.TryParse(AlternateContentUniqueId, out mapped) && idMapping.TryGetValue(mapped, out mapped))
            {
                AlternateContentUniqueId = mapped.ToString();
            }
        }

        #endregion IAlternateContentProvider Members

        public override void Assign(Object source)
        {
            if (!ReferenceEquals(this, source))
            {
                base.Assign(source);
                // The cast throws InvalidCastException if source is not SyndicatedContent.
                var typedSource = (SyndicatedContent)source;
                PubDateFormat = typedSource.PubDateFormat;
                UseDescription = typedSource.UseDescription;
                UsePubDate = typedSource.UsePubDate;
                UseTitle = typedSource.UseTitle;
                // Goes through the setter, so the stored alternate reference changes only when the
                // ids differ.
                AlternateContentUniqueId = typedSource.AlternateContentUniqueId;
                ForwardPlayBehaviors = typedSource.ForwardPlayBehaviors;
            }
        }
    }
}
