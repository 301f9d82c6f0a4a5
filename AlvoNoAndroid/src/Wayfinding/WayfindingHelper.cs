/*
 * Static helpers for wayfinding code. One copies a map location's coordinates onto an event as
 * ActualX and ActualY text fields. The other turns an asset's storage into an ImageContent, either
 * by taking the stored object directly or by deserializing its XML data with the "Content"
 * serializer.
 */
using Common;
using Common.Engine;
using ContentManager.DataModel;
using CommonShared;
using ZalvaTro.Wayfinding;
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace AlvoNo.Wayfinding
{
    /// <summary>
    /// Collection of helper methods.
    /// </summary>
    public static class WayfindingHelper
    {
        #region Fields

        private const string ActualXFieldName = "ActualX";
        private const string ActualYFieldName = "ActualY";

        #endregion

        #region Methods

        public static void AddMapLocationToEvent(Event @event, MapLocation location)
        {
            // A null event or location makes the call a no-op rather than an error.
            if ((@event == null) || (location == null))
            {
                return;
            }

            // Coordinates are written with the current culture, so the text format, such as a
            // decimal comma, depends on the device locale.
            @event.SetValue(ActualXFieldName, location.X.ToString(CultureInfo.CurrentCulture));
            @event.SetValue(ActualYFieldName, location.Y.ToString(CultureInfo.CurrentCulture));
        }

        public static ImageContent GetImageContentFromTicket(RENRORIX.Contracts.IAssetTicket ticket)
        {
            if ((ticket == null) || (ticket.Storage == null))
                return null;

            ImageContent imageContent = null;

            try
            {
                //Is the ticket storage object data.
                if (ticket.Storage.Medium == RENRORIX.Contracts.AssetStorageMedium.Object)
                {
                    // The as cast yields null when the stored object is not an ImageContent.
                    imageContent = ticket.Storage.ObjectData as ImageContent;
                }
                //The ticket storage is data.
                else if (!string.IsNullOrWhiteSpace(ticket.Storage.Data))
                {
                    //Read the xml
                    using (XmlReader reader = new XmlTextReader(new StringReader(ticket.Storage.Data)))
                    {
                        //Deserialize the "Content" data model state to an ImageContent instance.
                        imageContent = SerializerBuilder.GetSerializer(typeof(ContentManager.DataModel.Content), "Content").Deserialize(reader) as ImageContent;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading or deserializing is logged at debug level and
                // swallowed, so the caller only sees null.
                Logging.Logger.Debug(ex);
            }

            return imageContent;
        }

        #endregion
    }
}
