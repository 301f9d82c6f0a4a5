using System;

namespace Common.Engine
{
    /// <summary>
    /// Writes proof-of-play records: one start and one end entry for each played content item.
    /// </summary>
    public interface ILogWriter_ProofOfPlay
    {
        bool WriteItemStartLog(string contentID, string friendlyContentName, string regionID, string templateID);
        bool WriteItemStartLog(Guid contentID, string friendlyContentName, Guid regionID, Guid templateID);
        bool WriteItemEndLog(string contentID);
        bool WriteItemEndLog(Guid contentID);
        void Flush();
    }
}
