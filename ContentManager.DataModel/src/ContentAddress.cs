using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Address of a piece of content inside a template: template id and index, region id and
    /// content id. A few special ContentId values turn it into a navigation marker instead of a
    /// real content reference.
    /// </summary>
    public class ContentAddress : BaseLevel
    {
        public ContentAddress() { }
        public ContentAddress(Guid templateId) : this(templateId.ToString()) { }
        public ContentAddress(string templateId)
        {
            _templateId = templateId;
        }

        /// <summary>
        /// XmlSerializer treats a "NameSpecified" member returning false as "omit Name", so Name is
        /// never written for an address.
        /// </summary>
        [XmlIgnore]
        public override bool NameSpecified
        {
            get
            {
                return false;
            }
        }
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }


        [ExternalProperty("property_regionId")]
        public virtual string RegionId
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
        string _regionId;

        [ExternalProperty("property_contentId")]
        public virtual string ContentId
        {
            get
            {
                return _contentId;
            }
            set
            {
                _contentId = value;
            }
        }
        string _contentId;

        /// <summary>
        /// The four marker flags below all read and write the same ContentId. Assigning true stores
        /// the marker; assigning false clears ContentId only when it currently holds that marker.
        /// Getters match by prefix, so "+3" also counts as an advance.
        /// </summary>
        [XmlIgnore]
        public virtual bool IsAdvance
        {
            get { return !String.IsNullOrEmpty(ContentId) && ContentId.StartsWith("+"); }
            set { if (value) ContentId = "+1"; else if (IsAdvance) ContentId = null; }
        }
        [XmlIgnore]
        public virtual bool IsRewind
        {
            get { return !String.IsNullOrEmpty(ContentId) && ContentId.StartsWith("-"); }
            set { if (value) ContentId = "-1"; else if (IsRewind) ContentId = null; }
        }
        [XmlIgnore]
        public virtual bool IsStartRegion
        {
            get { return !String.IsNullOrEmpty(ContentId) && ContentId.StartsWith("startregion"); }
            set { if (value) ContentId = "startregion"; else if (IsStartRegion) ContentId = null; }
        }
        [XmlIgnore]
        public virtual bool IsEndRegion
        {
            get { return !String.IsNullOrEmpty(ContentId) && ContentId.StartsWith("endregion"); }
            set { if (value) ContentId = "endregion"; else if (IsEndRegion) ContentId = null; }
        }

        public virtual string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // Null is stored as an empty string, so Text is never null and Equals compares ""
                // rather than null.
                _text = value ?? String.Empty;
            }
        }
        string _text = String.Empty;

        [ExternalProperty("property_templateId")]
        public virtual string TemplateId
        {
            get
            {
                return _templateId;
            }
            set
            {
                _templateId = value;
            }
        }
        string _templateId;

        [ExternalProperty("property_templateIndex")]
        public virtual int TemplateIndex
        {
            get
            {
                return _templateIndex;
            }
            set
            {
                _templateIndex = value;
            }
        }
        int _templateIndex;

        /// <summary>
        /// Markers take precedence over ids. For example, ContentId "+1" shows "Advance" even when
        /// a template is set. Otherwise the non-empty parts are joined by ", ", e.g. "Template:
        /// T[2], Region: R".
        /// </summary>
        public override string ToString()
        {
            if (this.IsAdvance)
                return "Advance";
            if (this.IsRewind)
                return "Rewind";
            if (this.IsStartRegion)
                return "Start Region";
            if (this.IsEndRegion)
                return "End Region";

            var sb = new StringBuilder();
            if (!Util.Forms.IsNullOrEmptyGuid(this.TemplateId))
                sb.Append("Template: " + this.TemplateId + "[" + this.TemplateIndex + "]");
            if (!Util.Forms.IsNullOrEmptyGuid(this.RegionId))
            {
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.Append("Region: " + this.RegionId);
            }
            if (!Util.Forms.IsNullOrEmptyGuid(this.ContentId))
            {
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.Append("Content: " + this.ContentId);
            }
            return sb.ToString();
        }

        /// <summary>
        ///   <para>Assigns the state of the specified <paramref name="source"/> object to <b>this</b> object.  <b>This</b> object
        /// takes on the state of the other object.</para>
        /// </summary>
        /// <param name="source">
        ///   <para>The <see cref="System.Object" /> to read and assign to <b>this</b> object.</para>
        /// </param>
        public override void Assign(object source)
        {
            // The reference check skips self-assignment. base.Assign runs before the cast, so a
            // source that is not a ContentAddress throws InvalidCastException after base state is
            // already copied.
            if (this != source)
            {
                base.Assign(source);
                var ca = (ContentAddress)source;

                this.RegionId = ca.RegionId;
                this.ContentId = ca.ContentId;
                this.TemplateId = ca.TemplateId;
                this.Text = ca.Text;
                this.TemplateIndex = ca.TemplateIndex;
            }
        }

        /// <summary>
        ///   <para>Determines whether <b>this</b> object is equal to the specified <paramref name="obj"/> object.</para>
        /// </summary>
        /// <param name="obj">
        ///   <para>The <see cref="System.Object" /> to compare with the current <see cref="System.Object" />.</para>
        /// </param>
        /// <returns>
        /// <para><see langword="true" /> if the specified <paramref name="obj"/> is equal to <b>this</b> instance; otherwise, <see langword="false" />.</para>
        /// </returns>
        public override bool Equals(object obj)
        {
            if (!(obj is ContentAddress))
                return false;
            var other = (ContentAddress)obj;
            // The ids are compared as strings with ordinal, case-sensitive equality. Name and
            // other base state are not part of equality.
            return (this.TemplateId == other.TemplateId) &&
                (this.RegionId == other.RegionId) &&
                (this.ContentId == other.ContentId) &&
                (this.TemplateIndex == other.TemplateIndex) &&
                (this.Text == other.Text);
        }
        /// <summary>
        /// <para>Serves as a hash function for <b>this</b> type.</para>
        /// </summary>
        /// <returns>
        /// <para>A hash code for <b>this</b> instance that is suitable for use in hash table and hashing algorithms and data structures such as a hash table.</para>
        /// </returns>
        public override int GetHashCode()
        {
            // The hash depends only on the runtime type. Types whose name starts with "CProxyType"
            // are mapped to their base type, so proxy and plain instances of the same class hash
            // alike.
            var t = this.GetType();
            
            if (t.ToString().StartsWith("CProxyType"))
                t = t.BaseType;
            return t.GetHashCode();
        }
    }
}
