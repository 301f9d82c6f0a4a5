/*
 * Holds a TimeSpan as separate Days, Hours and Minutes for XML, since the TimeSpan property itself
 * is ignored by the serializer. Seconds and smaller parts are dropped. For example, 1.02:03:04.5
 * stores 1, 2 and 3, and reads back as 1.02:03:00.
 */
using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    [Serializable()]
    public class SerializableTimeSpan
    {
        public SerializableTimeSpan() 
        {

        }

        public SerializableTimeSpan(TimeSpan ts)
        {
            this.TimeSpan = ts;
        }
        
        protected int _days;
        public int Days
        {
            get { return _days; }
            set { _days = value; }
        }

        protected int _hours;
        public int Hours
        {
            get { return _hours; }
            set { _hours = value; }
        }

        protected int _minutes;
        public int Minutes
        {
            get { return _minutes; }
            set { _minutes = value; }
        }

        [XmlIgnore()]
        public TimeSpan TimeSpan
        {
            get
            {
                // Seconds are always zero here, so a round trip cuts any time down to whole
                // minutes.
                return new TimeSpan(Days,Hours,Minutes,0);
            }
            set
            {
                Days = value.Days;
                Hours = value.Hours;
                Minutes = value.Minutes;
            }
        }
    }
}
