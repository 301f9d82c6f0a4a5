/*
 * Tracks one named live-data cache entry: whether it is active, the collector feeding it and a
 * deployment-change event. Done reports when the entry counts as finished, and Dispose releases
 * the collector and marks the entry inactive.
 */
using RENRORIX.Contracts;

namespace AlvoNo
{
    public class CacheLiveDataEvents : ICacheDataItem
    {
        public string Name { get; protected set; }
        public bool Active
        {
            get { return _Active; }
            set { _Active = value; }
        }
        public bool Done
        {
            get
            {
                // An active entry is never done. Once inactive, it is done if it has no event, if
                // the event is already signaled (WaitOne(0) does not block), or if its collector
                // is single use.
                bool result = !Active;
                if (result && _DeploymentUpdateEvent != null &&
                    _DeploymentUpdateEvent.Event != null)
                {
                    result = _DeploymentUpdateEvent.Event.WaitOne(0);
                }

                if (!Active && _Collector != null)
                    if (_Collector.SingleUse)
                        result = true;

                return result;
            }
        }
        /// <summary>
        /// Assigning a collector reactivates the entry, so Done turns false again.
        /// </summary>
        public AlvoNo.LiveData.LiveDataCollector Collector { get { return _Collector; } set { _Collector = value; Active = true;} }

        protected bool _Active = true;

        protected IMCPSystemEvent _DeploymentUpdateEvent;

        private AlvoNo.LiveData.LiveDataCollector _Collector = null;

        public CacheLiveDataEvents(string name, IMCPSystemEvent deploymentChangedEvent)
        {
            Name = name;

            _DeploymentUpdateEvent = deploymentChangedEvent;
        }

        public void Dispose()
        {
            if (_Collector != null)
            {
                _Collector.Dispose();
                _Collector = null;
            }

            _DeploymentUpdateEvent = null;

            _Active = false;

        }
    }
}
