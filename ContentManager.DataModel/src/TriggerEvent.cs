using System;
using System.Xml.Serialization;


namespace ContentManager.DataModel
{
    /// <summary>
    /// XmlInclude lists every concrete subtype the serializer may meet; a new subtype must be added
    /// here or it will not round-trip.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(RouteTriggerEvent))]
    [XmlInclude(typeof(StopTriggerEvent))]
    [XmlInclude(typeof(InteractiveTriggerEvent))]
    public abstract class TriggerEvent:BaseLevel
    {
        // triggers have no properties except those implemented by BaseLevel.

        public TriggerEvent()
        {
        }
    }
}
