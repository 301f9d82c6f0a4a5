using System;
using System.Collections;
using System.Collections.Generic;

using CommonShared;

using ContentManager.DataModel;

using RENRORIX.Engine;

namespace AlvoNo.Channels
{
	/// <summary>
	/// Shares one ChannelComponent per reference id across every caller and counts references, so a
	/// channel is disposed only when its last holder releases it.
	/// </summary>
	public static class ChannelFactory
	{
		#region Fields (1) 

		static readonly Dictionary<string, ReferenceCountWrapper<ChannelComponent>>	_ChannelComponents = new Dictionary<string, ReferenceCountWrapper<ChannelComponent>>();

		#endregion Fields 

		#region Methods (3) 

		// Public Methods (3) 

		/// <summary>
		///     Gets a <see cref="ChannelComponent" /> instance for the specified <see cref="IRenrorixChannelSubscriptionNode" />.
		/// </summary>
		/// <param name="subscription">
		///     The subscription to process.
		/// </param>
		/// <returns>
		///     An <see cref="IRenrorixChannel" /> instance associated with the <paramref name="subscription" /> if one exists.  Otherwise, <see langword="null" />.
		/// </returns>
		/// <remarks>
		///     This method will eventually support other media types so callers must not assume that the returned channel is
		///     of a specific media type.
		/// </remarks>
		public static RENRORIX.Contracts.Channels.IRenrorixChannel GetChannel(IRenrorixChannelSubscription subscription)
		{
			if (subscription == null)
			{
				throw new ArgumentNullException("subscription");
			}
			if (string.IsNullOrEmpty(subscription.ChannelReferenceId))
			{
				throw new ArgumentException(string.Format("The {0}'s '{1}' property is null or empty-string.", "subscription", "ChannelReferenceId"), "subscription");
			}

			ReferenceCountWrapper<ChannelComponent> channelWrapper;
			// A single lock covers lookup, creation, the count increment and adding to the watch
			// list, so two callers asking for the same id can never create two channels.
			lock (((ICollection)_ChannelComponents).SyncRoot)
			{
				if (!_ChannelComponents.TryGetValue(subscription.ChannelReferenceId, out channelWrapper))
				{
					var contractServices = GameInterface.MyInterface?.PluginServices;
					// The plugin services may be absent, and in that case the screen and content
					// manager are passed as null.
					var channel = new ChannelComponent(contractServices?.GameScreen, contractServices?.GlobalContentManager, subscription) { Initialized = true };
					channelWrapper = new ReferenceCountWrapper<ChannelComponent>(channel);
					// The key is the channel's own ReferenceId. If that differs from the
					// subscription's id, later lookups by the subscription id will miss and create
					// another channel.
					_ChannelComponents.Add(channel.ReferenceId, channelWrapper);
				}

				// Every call adds a reference, including the one that creates the channel, so each
				// GetChannel needs a matching ReleaseChannel.
				channelWrapper.AddReference();
				ChannelService.Instance.TryAddChannelToWatchList(channelWrapper.Item);
			}

			return channelWrapper.Item;
		}

		/// <summary>
		///     Gets a <see cref="ChannelComponent" /> instance for the specified <see cref="IRenrorixChannelSubscriptionNode" />.
		/// </summary>
		/// <param name="channelReferenceId">
		///     The ID that identifies this subscription
		/// </param>
		/// <param name="channelDeploymentId">
		///     The ID that identifies the target deployment of content that is to be fetched.
		/// </param>
		/// <param name="connectionProperties">
		///     The connection properties used when fetching <paramref name="channelDeploymentId" />.
		/// </param>
		/// <returns>
		///     An <see cref="IRenrorixChannel" /> instance associated with the <paramref name="channelDeploymentId" /> if one exists.  Otherwise, <see langword="null" />.
		/// </returns>
		/// <remarks>
		///     This method will eventually support other media types so callers must not assume that the returned channel is
		///     of a specific media type.
		/// </remarks>
		public static RENRORIX.Contracts.Channels.IRenrorixChannel GetChannel(string channelReferenceId, string channelDeploymentId, IZalvatroServicesConnectionProperties connectionProperties, int deploymentUpdateInterval)
		{
			if (string.IsNullOrEmpty(channelReferenceId))
			{
				throw new ArgumentNullException("channelReferenceId");
			}
			if (string.IsNullOrEmpty(channelDeploymentId))
			{
				throw new ArgumentNullException("channelDeploymentId");
			}
			if (connectionProperties == null)
			{
				throw new ArgumentNullException("connectionProperties");
			}

			ReferenceCountWrapper<ChannelComponent> channelWrapper;
			lock (((ICollection)_ChannelComponents).SyncRoot)
			{
				// For an existing id the deployment id, connection properties and update interval
				// passed here are ignored, and the first caller's values are kept.
				if (!_ChannelComponents.TryGetValue(channelReferenceId, out channelWrapper))
				{
					var contractServices = GameInterface.MyInterface?.PluginServices;
					var channel = new ChannelComponent(contractServices?.GameScreen, contractServices?.GlobalContentManager, channelReferenceId, channelDeploymentId, connectionProperties)
					{
						DeploymentUpdateInterval = deploymentUpdateInterval,
						Initialized = true
					};
					channelWrapper = new ReferenceCountWrapper<ChannelComponent>(channel);
					_ChannelComponents.Add(channel.ReferenceId, channelWrapper);
				}

				channelWrapper.AddReference();
				ChannelService.Instance.TryAddChannelToWatchList(channelWrapper.Item);
			}

			return channelWrapper.Item;
		}

		/// <summary>
		/// An empty or unknown id is ignored. Each call drops one reference.
		/// </summary>
		public static void ReleaseChannel(string channelReferenceId)
		{
			if (string.IsNullOrEmpty(channelReferenceId))
				return;

			lock (((ICollection)_ChannelComponents).SyncRoot)
			{
				ReferenceCountWrapper<ChannelComponent> channelWrapper;
				if (_ChannelComponents.TryGetValue(channelReferenceId, out channelWrapper))
				{
					channelWrapper.Release();
					// At zero the channel leaves the watch list and the map before it is disposed,
					// so no new lookup can return a channel that is being disposed.
					if (channelWrapper.ReferenceCount <= 0)
					{
						ChannelService.Instance.RemoveChannelFromWatchList(channelReferenceId);
						_ChannelComponents.Remove(channelReferenceId);
						channelWrapper.Item.Dispose();
					}
				}
			}
		}

		#endregion Methods 
	}
}
