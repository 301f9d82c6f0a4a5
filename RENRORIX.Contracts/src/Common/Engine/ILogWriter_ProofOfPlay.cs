namespace Common.Engine
{
    /// <summary>
    /// Writes proof-of-play records: one start and one end entry for each played content item.
    /// </summary>
    public interface ILogWriter_ProofOfPlay
    {
        bool WriteItemStartLog(string contentID, string friendlyContentName, string regionID, string templateID);
        bool WriteItemEndLog(string contentID);
        void Flush();
    }
}
