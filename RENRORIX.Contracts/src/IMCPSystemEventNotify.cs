namespace RENRORIX.Contracts
{
    /// <summary>
    /// Engine-wide events looked up by name.
    /// </summary>
    public interface IMCPSystemEventNotify
    {
        bool TriggerEvent(string eventName);
        /// <summary>
        /// Gives the subscriber the event object to wait on; returns false if the subscription
        /// fails.
        /// </summary>
        bool Subscribe(string eventName, out IMCPSystemEvent systemEvent);
        int GetTotalSubscribers(string eventName);
    }
}
