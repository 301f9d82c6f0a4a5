using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Represents a XML data format.
    /// </summary>
    [ExternalProperty(100)]
    public class XmlDataFormat : DataFormat
    {
        #region Properties

        /// <summary>
        /// Instantiates a new XmlDataFormat object with a default xpath expression.
        /// </summary>
        /// <remarks>This overload is required for serialization</remarks>
        public XmlDataFormat()
        {
        }

        /// <summary>
        /// Instantiates a new XmlDataFormat object with a specified xpath expression.
        /// </summary>
        public XmlDataFormat(string xpath)
        {
            // A null argument is stored as String.Empty, so XPath never returns null.
            _xpath = xpath ?? String.Empty;
        }

        /// <summary>
        /// Retrieves or specifies the XPath expression to use to retrieve the item(s).
        /// </summary>
        [ExternalProperty("property_xPath")]
        public virtual string XPath
        {
            get { return _xpath; }
            // Null and empty both become String.Empty, so after any assignment XPath never returns
            // null and GetHashCode can call XPath.GetHashCode.
            set { _xpath = String.IsNullOrEmpty(value) ? String.Empty : value; }
        }

        /// <summary>
        /// Defaults to a copy on deploy xslt stylesheet
        /// </summary>
        static DynamicUrl DefaultStylesheet
        {
            // A new instance is made on each read, so fields holding the default never share one
            // DynamicUrl object.
            get { return new DynamicUrl(DeploymentBehavior.CopySource); }
        }

        /// <summary>
        /// Retrieves or specifies the xslt stylesheet to transform the data from XML.
        /// </summary>
        [ExternalProperty("property_stylesheet")]
        public virtual DynamicUrl Stylesheet
        {
            get { return _stylesheet; }
            set { _stylesheet = value; }
        }

        /// <summary>
        /// Retrieves or specifies the xslt stylesheet to transform the data from XML using a string (currently compatible with Windows platform only)
        /// </summary>
        [XmlElement("StylesheetPath")]
        public virtual string SerializableStylesheetPath
        {
            get
            {
                DynamicUrl url = Stylesheet;
                if (url == null)
                {
                    return string.Empty;
                }
                else
                {
                    return url.Path;
                }
            }
            set
            {
                // The serialized path is applied only while the stylesheet still equals the
                // default or is null, so a stylesheet already set is not overwritten.
                if (Stylesheet == null || Stylesheet.Equals(DefaultStylesheet))
                {
                    // An empty or null path clears the stylesheet, so the default copy-on-deploy
                    // stylesheet is dropped.
                    Stylesheet = string.IsNullOrEmpty(value) ? null : new DynamicUrl(value);
                }
            }
        }

        /// <summary>
        /// Retrieves or specifies the xslt stylesheet to transform the data from XML using a string (currently compatible with Windows platform only)
        /// </summary>
        [XmlIgnore]
        public virtual string StylesheetPath
        {
            get
            {
                DynamicUrl url = Stylesheet;
                // Unlike SerializableStylesheetPath, a stylesheet that is not a file gives an
                // empty path here.
                if (url == null || !url.IsFile())
                {
                    return string.Empty;
                }
                else
                {
                    return url.Path;
                }
            }
            set
            {
                // This setter replaces the stylesheet no matter its current value, and an empty
                // path clears it.
                Stylesheet = String.IsNullOrEmpty(value) ? null : new DynamicUrl(value);
            }
        }

        /// <summary>
        /// Returns or sets whether the format should use child-elements to retrieve the data.
        /// </summary>
        [ExternalProperty("property_useChildNodes")]
        public virtual bool UseChildNodes
        {
            get { return _useChildNodes; }
            set { _useChildNodes = value; }
        }

        /// <summary>
        /// Returns or sets whether the format should use attributes to compose the resulting data.
        /// </summary>
        [ExternalProperty("property_useAttributes")]
        public virtual bool UseAttributes
        {
            get { return _useAttributes; }
            set { _useAttributes = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets a human readable description of this data format instance
        /// </summary>
        public override string ToString()
        {
            return "XML Document: " + this.XPath;
        }

        /// <summary>
        /// Checks format instance equality
        /// </summary>
        /// <param name="that">Object to compare the format instance with</param>
        /// <returns>True if both format objects equal, else false</returns>
        public override bool Equals(object that)
        {
            if (ReferenceEquals(this, that)) return true;

            bool equal = false;
            XmlDataFormat format = that as XmlDataFormat;
            // The exact type check keeps a subclass instance from comparing equal to a base
            // instance, so Equals stays symmetric.
            if (format != null && format.GetType() == this.GetType())
            {
                DynamicUrl thisStylesheet = this.Stylesheet;
                // A null stylesheet and an empty stylesheet, as judged by
                // DynamicUrl.IsNullOrEmpty, count as equal.
                equal = (this.XPath == format.XPath) &&
                        ((DynamicUrl.IsNullOrEmpty(thisStylesheet) && DynamicUrl.IsNullOrEmpty(format.Stylesheet)) || (thisStylesheet != null && thisStylesheet.Equals(format.Stylesheet))) &&
                        (this.UseAttributes == format.UseAttributes) &&
                        (this.UseChildNodes == format.UseChildNodes);
            }

            return equal;
        }

        /// <summary>
        /// Gets a hash code for instances of this type
        /// </summary>
        /// <returns>Integer representing type instance hash code</returns>
        public override int GetHashCode()
        {
            // XOR of the two bool hashes cancels when both flags match. For example, true/true and
            // false/false give the same value.
            return this.XPath.GetHashCode() ^
                   (this.Stylesheet == null ? 0 : this.Stylesheet.GetHashCode()) ^
                   this.UseAttributes.GetHashCode() ^
                   this.UseChildNodes.GetHashCode();
        }

        /// <summary>
        /// Gets a collection of any dynamic Url contained by the data format (for instance, a stylesheet).
        /// </summary>
        public override ICollection<DynamicUrl> Urls
        {
            get
            {
                // The stylesheet is added to the collection the base returns, so every call adds
                // it again to whatever the base supplies.
                ICollection<DynamicUrl> urls = base.Urls;

                if (Stylesheet != null)
                {
                    urls.Add(Stylesheet);
                }

                return urls;
            }
        }

        /// <summary>
        /// Copies the state of the given source object to the current instance.
        /// </summary>
        /// <param name="source">The object to get state from.</param>
        public override void Assign(object source)
        {
            if (ReferenceEquals(this, source)) return;

            base.Assign(source);
            // A direct cast, so a source of another type throws InvalidCastException after
            // base.Assign has already run.
            XmlDataFormat xmlDataFormat = (XmlDataFormat)source;
            this.XPath = xmlDataFormat.XPath;
            this.UseAttributes = xmlDataFormat.UseAttributes;
            this.UseChildNodes = xmlDataFormat.UseChildNodes;
            // When cloning, the stylesheet is copied so the two formats don't share one
            // DynamicUrl. Otherwise the reference is shared.
            this.Stylesheet = Cloning ? this.Clone(xmlDataFormat.Stylesheet) : xmlDataFormat.Stylesheet;
        }

        /// <summary>
        /// Gets a collection of items that should be deployed when the package is persisted.
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                List<ILevel> dependentItems = new List<ILevel>(base.DependentPersistentItems);

                if (this.Stylesheet != null)
                {
                    dependentItems.Add(this.Stylesheet);
                }

                return dependentItems;
            }
        }

        #endregion

        #region Fields

        bool _useAttributes = true;
        bool _useChildNodes = true;
        /// <summary>
        /// A new format starts with the copy-on-deploy stylesheet, which is what the
        /// SerializableStylesheetPath setter checks for.
        /// </summary>
        DynamicUrl _stylesheet = DefaultStylesheet;

        /// <summary>
        /// This default is applied only by the parameterless constructor path.
        /// </summary>
        protected string _xpath = "//event";

        #endregion
    }
}
