using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel.Wayfinding
{
    /// <summary> 
    /// Represents a data format that refers to Map content by its content ID.
    /// </summary>
    [ExternalProperty(250)]
    public class MapDataFormat : DataFormat
    {
        /// <summary>
        /// Guid.Empty means that no map has been selected yet.
        /// </summary>
        private Guid _contentId = Guid.Empty;

        /// <summary> 
        /// Represents a setting for the Map data format. 
        /// </summary> 
        public MapDataFormat()
        {
            // Nothing to do
        }

        /// <summary>
        /// Gets or sets the resource reference used to find the map in the repository.
        /// </summary>
        /// <value>The resource reference indicating the map to be shown.</value>
        [ExternalProperty("property_map")]
        public virtual Guid ContentId
        {
            get { return _contentId; }
            set { _contentId = value; }
        }

        /// <summary>
        /// The map is located by ContentId, so no URL is needed.
        /// </summary>
        public override bool RequiresUrl
        {
            get { return false; }
        }

        public override string ToString()
        {
            return "Map content: " + ContentId;
        }

        /// <summary>
        /// Two formats are equal only when both are MapDataFormat and share the same ContentId.
        /// This is consistent with GetHashCode, which hashes only the ContentId.
        /// </summary>
        public override bool Equals(object other)
        {
            var equals = false;
            var mapDataFormat = other as MapDataFormat;
            if (mapDataFormat != null)
                equals = ContentId == mapDataFormat.ContentId;
            return equals;
        }

        public override int GetHashCode()
        {
            return ContentId.GetHashCode();
        }

        public override void Assign(object source)
        {
            // Self-assignment is skipped. A source that is not a MapDataFormat throws
            // InvalidCastException after the base assignment has run.
            if (this != source)
            {
                base.Assign(source);
                MapDataFormat mapDataFormat = (MapDataFormat)source;
                ContentId = mapDataFormat.ContentId;
            }
        }
    }
}
