using System;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// Data kept in the cache by name; it is dropped once it is done.
    /// </summary>
    public interface ICacheDataItem : IDisposable
    {
        bool Active { get; set; }
        bool Done { get; }
    }

    /// <summary>
    /// Named cache of data items shared between components.
    /// </summary>
    public interface ICacheDataManager
    {
        bool StoreData(string name, ICacheDataItem data);
        T RetrieveData<T>(string name) where T : class;
        /// <summary>
        /// Removes and disposes the items that are done.
        /// </summary>
        void Maintenance();
    }
}
