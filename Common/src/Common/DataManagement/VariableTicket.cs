/*
 * Ties variable-backed storage to the change event that came with the lookup, so a holder can read
 * the value and reach that event. The data-taking constructor seeds the storage's fallback value.
 * Dispose drops both references, after which Storage returns null.
 */
using System;
using RENRORIX.Contracts;

namespace Common.DataManagement
{
    public class VariableTicket : IAssetTicket, IDisposable
    {
        protected IMCPSystemEvent _AssetUpdateEvent;
        public VariableTicket(IVariableContainer container, string variableName, IMCPSystemEvent updateEvent, AssetStorageMedium medium = AssetStorageMedium.Variable)
        {
            _AssetUpdateEvent = updateEvent;
            _Storage = new VariableStorage(container, variableName, medium);
        }

        public IMCPSystemEvent AssetUpdatEvent
        {
            get { return _AssetUpdateEvent; }
        }

        public VariableTicket(IVariableContainer container, string variableName, IMCPSystemEvent updateEvent, string data, AssetStorageMedium medium = AssetStorageMedium.Variable) : this(container, variableName, updateEvent, medium)
        {
            // Becomes the fallback Data whenever the container no longer resolves the name.
            _Storage.Data = data;
        }

        public IAssetStorage Storage {
            get { return _Storage; }
        }

        public bool IsObserverOnly { get; set; } = false;
        public string OriginalUrl { get;}
        internal VariableStorage _Storage;

        // MARK: - IMCPItemBase

        public bool IsAssetReleasedOnItemDestroy()
        {
            // Returns false, so destroying the item does not release this asset.
            return false;
        }

        // MARK: - IReuseable

        public void ItemReset()
        {

        }

        public void Dispose()
        {
            _Storage = null;
            _AssetUpdateEvent = null;
        }
    }
}
