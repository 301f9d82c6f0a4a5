/*
 * Declares what a retrieved channel deployment exposes: reference id, deployment URL, and a
 * release call.
 */
namespace RENRORIX.Contracts.Channels
{
    public interface IChannelDeploymentReceipt
    {
        string ChannelReferenceId { get; }

        IAssetUrl ChannelDeploymentUrl { get; }

        void ReleaseChannel();
    }
}
