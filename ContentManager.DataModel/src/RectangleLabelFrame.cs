/*
 * Rectangle label frame type adding no members to its event-list label frame base.
 */
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    [ExternalProperty(100)]
    public class RectangleLabelFrame : EventListLabelFrame
    {
        public RectangleLabelFrame()
        {
        }
    }
}
