/*
 * Declares the channel operations: retrieving a deployment, which returns a receipt; looking up
 * deployment and content URLs of watched channels by reference id; and setting a channel script
 * command, in overloads taking nothing extra, a duration, or an end time.
 */
using RENRORIX.Engine;
using System;

namespace RENRORIX.Contracts.Channels
{
    public interface IChannelService
    {
        IChannelDeploymentReceipt RetrieveChannelDeployment(
            string deploymentId,
            IZalvatroServicesConnectionProperties connectionProperties,
            int    updateInterval,
            bool   isDefaultChannel = true);

        bool TryGetWatchedChannelDeploymentUrl(string channelReferenceId, out IAssetUrl deploymentUrl);

        /// <summary>
        /// The hint URL is passed in, and the resolved content URL comes back through
        /// actualContentUrl.
        /// </summary>
        bool TryGetWatchedChannelContentUrl(string channelReferenceId, IAssetUrl contentUrlHint, out IAssetUrl actualContentUrl);

        bool SetChannelScriptCommand(
            string channelDeploymentId);

        bool SetChannelScriptCommand(
            string channelDeploymentId,
            TimeSpan duration);

        bool SetChannelScriptCommand(
            string   channelDeploymentId,
            DateTime endTime);
    }
}
