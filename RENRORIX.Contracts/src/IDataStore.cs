namespace RENRORIX.Contracts
{
    /// <summary>
    /// One entry of the data store.
    /// </summary>
    public interface IDSItem
    {
        object Payload { get; set; }
    }

    /// <summary>
    /// Hierarchical key/value store; a lookup goes up to the parent stores unless doNotRecurse is set.
    /// </summary>
    public interface IDataStore
    {
        bool AddItem(string key, ref IDSItem item);
        bool GetItem(string key, out IDSItem item, bool doNotRecurse = false);
        bool RemoveItem(string key);
    }
}
