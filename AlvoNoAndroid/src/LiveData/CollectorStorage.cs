/*
 * Exposes a live data collector's parsed events as an asset storage in the remote content medium.
 * Reading ObjectData pulls the collector's events into a private container once the collector
 * reports at least one parse, copies the collector's status code, and returns that container's
 * event list. Before that it returns whatever was last assigned. EqualStorage compares the
 * concrete type, the medium and that object, and IsError reports any nonzero status.
 */
namespace AlvoNo.LiveData
{
    using ContentManager.DataModel;
    using ZalvaTro.Download;
    using RENRORIX.Contracts;

    public class CollectorStorage : IAssetStorage
    {
        protected LiveDataCollector _Collector;
        protected object ObjData;

        public AssetStorageMedium Medium
        {
            get { return AssetStorageMedium.RemoteContent; }
        }

        public string Path { get; set; }
        public string Data { get; set; }
        public object ObjectData
        {
            get
            {
                // Every read after the first parse transfers the events again and refreshes
                // StatusCode, so this getter has side effects.
                if ( _Collector.WasDataParsedOnce() )
                {
                    UseNewEventList();
                    ObjData = _LiveDataContainer.EventList;
                }
                return ObjData;
            }
            set
            {
                ObjData = value;
            }
        }

        public int StatusCode { get; protected set; }

        protected LiveDataContainer _LiveDataContainer = new LiveDataContainer(null) { CurrentIndex = -1 };

        public CollectorStorage(LiveDataCollector col)
        {
            _Collector = col;
            StatusCode = 0;
        }

        protected void UseNewEventList()
        {
            _Collector.TransferEvents(_LiveDataContainer);
            StatusCode = _Collector.StatusCode;
        }

        public bool EqualStorage(IAssetStorage other)
        {
            if (other == null)
            {
                return false;
            }

            if (other.GetType() != GetType())
            {
                return false;
            }

            if (Medium != other.Medium)
            {
                return false;
            }

            // Uses this instance's cached field rather than its getter, so no transfer runs here,
            // while reading other.ObjectData may run the other storage's transfer.
            if (ObjData == null)
            {
                return other.ObjectData == null;
            }
            return ObjData.Equals(other.ObjectData);
        }

        public bool IsError()
        {
            return StatusCode != 0;
        }
    }
}
