using Common.Engine;

namespace Common.Enums
{
    /// <summary>
    /// Kinds of proof-of-play log entries, as the int values LogReader_ProofOfPlay stores in
    /// BaseLogMessage.MessageType.
    /// </summary>
    public static class LogMessageType
    {
        public const int SYSTEM_START = (int)LogReader_ProofOfPlay.MessageTypes.EVENT_APPSTART;
        public const int SYSTEM_END = (int)LogReader_ProofOfPlay.MessageTypes.EVENT_APPEND;
        public const int START = (int)LogReader_ProofOfPlay.MessageTypes.PLAYLOGITEM;
        public const int END = (int)LogReader_ProofOfPlay.MessageTypes.PLAYLOGENDITEM;
    }
}
