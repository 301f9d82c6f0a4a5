namespace RENRORIX.Contracts.Channels
{
    /// <summary>
    /// One file in a channel deployment; HashValue identifies its expected content.
    /// </summary>
    public interface IChannelDeploymentContent
    {
        string FileName { get; }
        string HashValue { get; }
        IAssetUrl Url { get; }
        IAssetTicket Ticket { get; }
        /// <summary>
        /// Fetches the file and returns whether it succeeded.
        /// </summary>
        bool Retrieve();
    }
}
