using RENRORIX.Contracts;
using RENRORIX.Contracts.Channels;
using System;

namespace AlvoNo.Channels
{
    /// <summary>
    /// Records a channel's reference ID and a clone of its deployment URL. It can release the
    /// channel's reference only once.
    /// </summary>
    public class ChannelDeploymentReceipt : IChannelDeploymentReceipt
    {
        private IRenrorixChannel _Channel;

        /// <summary>
        /// Initializes a new instance of the {@link ChannelDeploymentReceipt} class and sets the values of the {@link ChannelReferenceId} and
        /// {@link ChannelDeploymentUrl} properties with those from the <paramref name="channel"/>'s.
        /// </summary>
        /// <param name="channel"></param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public ChannelDeploymentReceipt(IRenrorixChannel channel)
        {
            if(channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }
            if(string.IsNullOrEmpty(channel.ReferenceId))
            {
                throw new ArgumentException($@"The channel's '{nameof(channel.ReferenceId)}' property is null or empty-string.", nameof(channel));
            }
            // Requires the channel to have a deployment URL, so a receipt can be made only after
            // the deployment ticket has been registered.
            if(channel.DeploymentUrl == null)
            {
                throw new ArgumentException($@"The channel's '{nameof(channel.DeploymentUrl)}' is null.", nameof(channel));
            }

            _Channel = channel;
            ChannelReferenceId = channel.ReferenceId;
            // A clone is taken, so the URL held by the receipt stays the same if the channel later
            // re-registers.
            ChannelDeploymentUrl = channel.DeploymentUrl.Clone();
        }

        public string ChannelReferenceId { get; }

        public IAssetUrl ChannelDeploymentUrl { get; }

        public void ReleaseChannel()
        {
            // The field is cleared after release, so later calls do nothing.
            _Channel?.Release();
            _Channel = null;
        }
    }
}
