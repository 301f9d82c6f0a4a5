// Stand-in for Lidgren.Network's NetIncomingMessageType: the kinds of message a peer hands to its reader.
namespace Lidgren.Network
{
    public enum NetIncomingMessageType
    {
        Error = 0,
        StatusChanged = 1 << 0,
        UnconnectedData = 1 << 1,
        ConnectionApproval = 1 << 2,
        Data = 1 << 3,
        Receipt = 1 << 4,
        DiscoveryRequest = 1 << 5,
        DiscoveryResponse = 1 << 6,
        VerboseDebugMessage = 1 << 7,
        DebugMessage = 1 << 8,
        WarningMessage = 1 << 9,
        ErrorMessage = 1 << 10,
        NatIntroductionSuccess = 1 << 11,
        ConnectionLatencyUpdated = 1 << 12,
        RawPacket = 1 << 13,
        ReceivedRawPacket = 1 << 14,
        Unknown = 1 << 15,
    }
}
