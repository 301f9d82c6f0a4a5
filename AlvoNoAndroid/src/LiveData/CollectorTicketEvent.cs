/*
 * Adapts a live data collector's update signal to the system event interface. The wait handle and
 * both triggers are forwarded to the collector's _UpdatedEvents, and the triggers do nothing when
 * the collector is null.
 */
namespace AlvoNo.LiveData
{
    using System.Threading;
    using RENRORIX.Contracts;

    public class CollectorTicketEvent : IMCPSystemEvent
    {
        protected LiveDataCollector _Collector = null;

        public CollectorTicketEvent( LiveDataCollector collector )
        {
            _Collector = collector;
            _InstanceIndex++;
        }

        #region IMCPSystemEvent Members

        public int TotalSubscribers
        {
            get
            {
                // We are always singular.
                return 1;
            }
        }

        public ManualResetEvent Event
        {
            get
            {
                return _Collector?._UpdatedEvents.Event;
            }
        }

        public void TriggerEvent()
        {
            _Collector?._UpdatedEvents?.TriggerEvent();
        }

        public void TriggerLocalEvent()
        {
            _Collector?._UpdatedEvents?.TriggerLocalEvent();
        }

        public int ObjectID
        {
            get
            {
                // _InstanceIndex is static and is bumped by every constructor, so each instance
                // reports the latest count of created instances, not the value at its own
                // creation.
                return _InstanceIndex;
            }
        }

        #endregion

        protected static int _InstanceIndex = 0;
    }

}
