using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Base class for content data sources (Json, Xml, Ical)
    /// </summary>
    /// <remarks>
    /// much of this (dataformat, updateinterval, etc.,) was originaly
    /// implemented for reading the location list from the local store or
    /// from the web.  At the time of writing, these properties have only
    /// been implemented for this one scenario.. trying to make it as
    /// general as possible here so if/when we change our minds (or if it
    /// magically becomes easy with the new version of the API), we can use it.
    /// </remarks>
    public class ResourceDataSource : BaseLevel
    {
        /// <summary>
        /// Zero until set; UpdateIntervalTicks writes this field directly, so deserializing raises
        /// no change notification.
        /// </summary>
        TimeSpan _resourcesUpdateInterval = TimeSpan.Zero;
        [System.Xml.Serialization.XmlIgnore()]
        public override bool NameSpecified
        {
            get { return false; }
        }

        private DynamicUrl _resourcesUrl;
        /// <summary>
        /// Url for obtaining the resource file
        /// </summary>
        [ExternalProperty("property_location")]
        public virtual DynamicUrl ResourcesUrl
        {
            get
            {
                return _resourcesUrl;
            }
            set
            {
                ProcessChange(ref _resourcesUrl, value);
            }
        }

        private DataFormat _resourcesDataFormat;
        /// <summary>
        /// Type of data format being read
        /// </summary>
        [ExternalProperty("property_dataFormat")]
        [System.Xml.Serialization.XmlIgnore()]
        public virtual DataFormat ResourcesDataFormat
        {
            get
            {
                return _resourcesDataFormat;
            }
            set
            {
                ProcessChange(ref _resourcesDataFormat, value);
            }
        }

        /// <summary>
        /// Wraps the format in a helper element so XML serialization can write the format, which is
        /// itself excluded by XmlIgnore.
        /// </summary>
        [System.Xml.Serialization.XmlElement("ResourcesDataFormat")]
        public DataFormatSerializingHelper ResourceDataHelper
        {
            get
            {
                DataFormatSerializingHelper helper = new DataFormatSerializingHelper();
                helper.InnerContent.Add(ResourcesDataFormat);

                return helper;
            }
            set
            {
                // A missing or empty helper clears the format to null; when there are several
                // entries, only the first is used.
                if (value != null && value.InnerContent.Any())
                {
                    ResourcesDataFormat = value.InnerContent.First();
                }
                else
                {
                    ResourcesDataFormat = null;
                }
            }
        }

        /// <summary>
        /// The update interval of the resource
        /// </summary>
        [ExternalProperty("property_updateInterval")]
        [System.Xml.Serialization.XmlIgnore()]
        public virtual TimeSpan UpdateInterval
        {
            get
            {
                return _resourcesUpdateInterval;
            }
            set
            {
                ProcessChange(ref _resourcesUpdateInterval, value);
            }
        }

        /// <summary>
        /// Serialization Helper method, does not notify
        /// </summary>
        public virtual long UpdateIntervalTicks
        {
            get
            {
                return _resourcesUpdateInterval.Ticks;
            }
            set
            {
                _resourcesUpdateInterval = TimeSpan.FromTicks(value);
            }
        }

        /// <summary>
        /// Checks for equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is ResourceDataSource))
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            // Only the interval, format and url count; base-level fields such as the name take no
            // part in equality.
            return (UpdateInterval.Equals(((ResourceDataSource)obj).UpdateInterval) &&
                   EqualsHelpers.ObjectEquals(ResourcesDataFormat, ((ResourceDataSource)obj).ResourcesDataFormat) &&
                   EqualsHelpers.ObjectEquals(ResourcesUrl, ((ResourceDataSource)obj).ResourcesUrl));
        }

        public override int GetHashCode()
        {
            return UpdateInterval.GetHashCode() ^
                   EqualsHelpers.ObjectGetHashCode(ResourcesDataFormat) ^
                   EqualsHelpers.ObjectGetHashCode(ResourcesUrl);
        }

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);
                ResourceDataSource original = (ResourceDataSource) source;
                // When Cloning, the url and format get their own copies, so later edits to the
                // source do not reach this object.
                ResourcesUrl = Cloning ? this.Clone(original.ResourcesUrl) : original.ResourcesUrl;
                ResourcesDataFormat = Cloning ? this.Clone(original.ResourcesDataFormat) : original.ResourcesDataFormat;
                UpdateInterval = original.UpdateInterval;
            }
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Starts from the base list so the url and format are persisted along with
                // whatever the base already depends on.
                List<ILevel> items = new List<ILevel>(base.DependentPersistentItems);
                if (ResourcesUrl != null)
                {
                    items.Add(ResourcesUrl);
                }

                if (ResourcesDataFormat != null)
                {
                    items.Add(ResourcesDataFormat);
                }

                return items;
            }
        }
    }
}
