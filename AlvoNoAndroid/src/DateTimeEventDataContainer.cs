/*
 * Holds a new Event for live data and stores a given time in its "Date/Time" value as text.
 */
using System;

using ContentManager.DataModel;

using ZalvaTro.Download;

namespace AlvoNo
{
    class DateTimeEventDataContainer : LiveDataContainer
    {
        public DateTimeEventDataContainer()
        {
            Event = new ContentManager.DataModel.Event();
        }

        public DateTimeEventDataContainer(IPlayerContext context)
        {
            Context = context;
            Event = new ContentManager.DataModel.Event();
        }

        /// <summary>
        /// DateTime.ToString() without a format writes the current culture's general date and time
        /// pattern.
        /// </summary>
        public void UpdateTime(DateTime dt)
        {
            if (Event != null)
                Event.SetValue("Date/Time", dt.ToString());
        }
    }
}
