using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.Contracts.Channels;
using RENRORIX.Engine;

namespace AlvoNo.Channels
{
	/// <summary>
	///     Defines a singleton service that manages the full, but limited number of channels that can be played by the SignalCloud player.
	///     At its most basic level, a 'channel' is a set of content items (e.g. movies, images, text cradles, etc.) that are delivered
	///     by a third party and presented by SignalCloud.
	/// </summary>
	public sealed class ChannelService : IChannelService
	{
		#region Fields (3) 
#region Properties (1)

		/// <summary>
		///     Gets the singleton instance of this type.
		/// </summary>
		public static ChannelService Instance { get; } = new ChannelService();

		#endregion Properties 

		// Periodically checks whether timed-play channels have reached their end time.
		readonly Timer	_ChannelPlayDurationTimer;

		// Provides lookup access to channels by their respective reference IDs.
		readonly Dictionary<string, IRenrorixChannel>	_ChannelWatchList	= new Dictionary<string, IRenrorixChannel>();

		// Holds those channels that are to be played for a specific duration.
		readonly List<TimedPlayChannel>	_TimedPlayChannels	= new List<TimedPlayChannel>();

		// Permits safe, concurrent access to the channel play queue.
		readonly object	_SyncRoot	= new object();

		#endregion Fields 

		#region Constructors (1) 

		// Prevent explicit instantiation
		ChannelService()
		{
			// Registers a timer that ensures content which has been played for a given maximum time period are removed from specific plays.
			_ChannelPlayDurationTimer = new Timer(1000) { Enabled = false };
			// The timer starts disabled. It is started only when a timed play is queued and
			// stopped once the queue is empty.
			_ChannelPlayDurationTimer.Elapsed += ChannelPlayDurationTimer_OnElapsed;
		}

		#endregion Constructors 

		#region Methods (15) 

		// Public Methods (9) 

		/// <summary>
		///     Retrieves a 'deployment' by its id.
		/// </summary>
		/// <param name="deploymentId">
		///     The deployment to retrieve.
		/// </param>
		/// <param name="connectionProperties">
		///     The connection properties use to contact the content server from which
		/// </param>
		/// <param name="updateInterval">
		///     The number of seconds indicating how often to check for an updated content deployment.
		/// </param>
		/// <param name="isDefaultChannel">
		///     <see langword="true" /> to indicate that this channel should be treated as the device's default content channel; 
		///     otherwise, <see langword="false" />.
		/// </param>
		/// <returns>
		///     An <see cref="IChannelDeploymentReceipt" /> corresponding to the supplied <paramref name="deploymentId" />.
		/// </returns>
		/// <remarks>
		///     Should you need to safely discard the implicitly-created channel here, you may do so by calling <see cref="ChannelFactory.ReleaseChannel" /> and passing the 
		///     uniquely-assigned reference ID found in the returned <see cref="IChannelDeploymentReceipt" />.
		/// </remarks>
		public IChannelDeploymentReceipt RetrieveChannelDeployment(string deploymentId, IZalvatroServicesConnectionProperties connectionProperties, int updateInterval, bool isDefaultChannel = true)
		{
			if (string.IsNullOrEmpty(deploymentId))
			{
				throw new ArgumentNullException("deploymentId");
			}
			if (connectionProperties == null)
			{
				throw new ArgumentNullException("connectionProperties");
			}

			// A fresh GUID means each call makes its own channel even for the same deployment id,
			// and the receipt carries that id for release.
			string uniqueChannelId = Guid.NewGuid().ToString();
			IRenrorixChannel channel = ChannelFactory.GetChannel(uniqueChannelId, deploymentId, connectionProperties, updateInterval);
			channel.IsDefault = isDefaultChannel;
			IChannelDeploymentReceipt receipt = null;

			// Play runs only after a successful retrieval. When retrieval fails the one reference
			// is released, which disposes the channel, and null is returned.
			if (channel.RetrieveDeployment())
			{
				if (isDefaultChannel)
				{
					channel.Play();
				}
				receipt = new ChannelDeploymentReceipt(channel);
			}
			else
			{
				// An error in content deployment retrieval indicates that this channel can never be fetched.
				ChannelFactory.ReleaseChannel(uniqueChannelId);
			}
			return receipt;
		}

		/// <summary>
		///     Attempts to retrieve the URL of a watched channel's deployment specification.
		/// </summary>
		/// <param name="channelReferenceId">
		///     A value uniquely identifying a <see cref="IRenrorixChannel" />.
		/// </param>
		/// <param name="deploymentUrl">
		///     A variable in which to store a <see cref="IAssetUrl" /> instance that corresponds to the
		///     <paramref name="channelReferenceId" /> on success, or <see langword="null" /> on failure.
		/// </param>
		/// <returns>
		///     <see langword="true" /> if the specified <paramref name="channelReferenceId" />-based channel's deployment
		///     specification is watched; otherwise, <see langword="false" />.
		/// </returns>
		public bool TryGetWatchedChannelDeploymentUrl(string channelReferenceId, out IAssetUrl deploymentUrl)
		{
			deploymentUrl = null;
			if (string.IsNullOrEmpty(channelReferenceId))
			{
				return false;
			}

			lock (_SyncRoot)
			{
				IRenrorixChannel watchedChannel;
				if (_ChannelWatchList.TryGetValue(channelReferenceId, out watchedChannel))
				{
					// A clone is returned so callers never hold the channel's own URL object.
					deploymentUrl = watchedChannel.DeploymentUrl?.Clone();
				}
			}
			return deploymentUrl != null;
		}

		/// <summary>
		///     Attempts to retrieve the URL of specified content item found within a watched channel's deployment specification.
		/// </summary>
		/// <param name="channelReferenceId">
		///     A value uniquely identifying a <see cref="IRenrorixChannel" />.
		/// </param>
		/// <param name="actualContentUrl">
		///     A variable in which to store a <see cref="IAssetUrl" /> instance that corresponds to the
		///     <paramref name="contentUrlHint" /> on success, or <see langword="null" /> on failure.
		/// </param>
		/// <returns>
		///     <see langword="true" /> if the ContentUrl within the specified <paramref name="channelReferenceId" />-based channel's
		///     deployment
		///     specification exists; otherwise, <see langword="false" />.
		/// </returns>
		public bool TryGetWatchedChannelContentUrl(string channelReferenceId, IAssetUrl contentUrlHint, out IAssetUrl actualContentUrl)
		{
			actualContentUrl = null;
			if (string.IsNullOrEmpty(channelReferenceId) || string.IsNullOrEmpty(contentUrlHint?.PathServer))
			{
				return false;
			}

			lock (_SyncRoot)
			{
				IRenrorixChannel watchedChannel;
				if (_ChannelWatchList.TryGetValue(channelReferenceId, out watchedChannel))
				{
					IChannelDeploymentContent deploymentContent;
					// PathServer of the hint is the lookup key into the channel's deployment
					// content.
					if (watchedChannel.TryGetDeploymentContent(contentUrlHint.PathServer, out deploymentContent))
					{
						actualContentUrl = deploymentContent.Url?.Clone();
					}
				}
			}
			return actualContentUrl != null;
		}

		/// <summary>
		///     Queues the indefinite playing of the channel deployment identified by <paramref name="channelDeploymentId" />.
		/// </summary>
		/// <param name="channelDeploymentId">
		///     A value uniquely identifying the channel to play.
		/// </param>
		/// <returns>
		///     <see langword="true" /> if <paramref name="channelDeploymentId"/> corresponds to a valid channel deployment identifier;
		///     otherwise <see langword="false" />.
		/// </returns>
		public bool SetChannelScriptCommand(string channelDeploymentId) { return SetChannelScriptCommandInternal(channelDeploymentId, DateTime.MaxValue); }

		/// <summary>
		///     Queues the playing of the channel deployment identified by <paramref name="channelDeploymentId" /> for a given duration.
		/// </summary>
		/// <param name="channelDeploymentId">
		///     A value uniquely identifying the channel to play.
		/// </param>
		/// <param name="duration">
		///     A <see cref="TimeSpan" /> that specifies how long the relevant channel is to be displayed for.
		/// </param>
		/// <returns>
		///     <see langword="true" /> if <paramref name="channelDeploymentId"/> corresponds to a valid channel deployment identifier;
		///     otherwise <see langword="false" />.
		/// </returns>
		public bool SetChannelScriptCommand(string channelDeploymentId, TimeSpan duration)
		{
			return SetChannelScriptCommandInternal(channelDeploymentId, DateTime.UtcNow.Add(duration));
		}

		/// <summary>
		///     Queues the playing of the channel deployment identified by <paramref name="channelDeploymentId" /> until a given time.
		/// </summary>
		/// <param name="channelDeploymentId">
		///     A value uniquely identifying the channel to play.
		/// </param>
		/// <param name="endTime">
		///     A <see cref="DateTime" /> that identifies when the relevant channel should cease being played.
		///     This argument is implicitly converted to <see cref="DateTimeKind.Utc" /> format.
		/// </param>
		/// <returns>
		///     <see langword="true" /> if <paramref name="channelDeploymentId"/> corresponds to a valid channel deployment identifier;
		///     otherwise <see langword="false" />.
		/// </returns>
		public bool SetChannelScriptCommand(string channelDeploymentId, DateTime endTime)
		{
			return SetChannelScriptCommandInternal(channelDeploymentId, endTime);
		}

		/// <summary>
		///     Attempts to add <paramref name="channel" /> to the watch list.
		/// </summary>
		/// <param name="channel">
		///     An <see cref="IRenrorixChannel" /> instance to watch.
		/// </param>
		/// <returns>
		///     <see langword="true" /> if we were able to add <paramref name="channel" /> to the watch list;
		///     otherwise, <see langword="false" />.
		/// </returns>
		public bool TryAddChannelToWatchList(IRenrorixChannel channel)
		{
			// A null channel or empty reference id is rejected without taking the lock.
			if (string.IsNullOrEmpty(channel?.ReferenceId))
			{
				return false;
			}
			lock (_SyncRoot)
			{
				// A duplicate has no adverse impact.
				if (!_ChannelWatchList.ContainsKey(channel.ReferenceId))
				{
					_ChannelWatchList.Add(channel.ReferenceId, channel);
					return true;
				}
				return false;
			}
		}

		/// <summary>
		///     Removes the channel identified by <paramref name="channelReferenceId" /> from the watch list.
		/// </summary>
		/// <param name="channelReferenceId">
		///     A value uniquely identifying a channel.  This must not be <see langword="null" />.
		/// </param>
		public void RemoveChannelFromWatchList(string channelReferenceId)
		{
			if (string.IsNullOrEmpty(channelReferenceId))
			{
				return;
			}
			lock (_SyncRoot)
			{
				IRenrorixChannel channel;
				if (!_ChannelWatchList.TryGetValue(channelReferenceId, out channel))
				{
					// Channel is not watched.
					return;
				}
				_ChannelWatchList.Remove(channelReferenceId);

				// Timed-play queue empty.
				if (!_TimedPlayChannels.Any())
				{
					return;
				}
				// Channels are matched by reference, so only the timed entry for this exact
				// instance is removed.
				TimedPlayChannel timedPlayChannel = _TimedPlayChannels.FirstOrDefault(tpc => tpc.Channel == channel);
				if (timedPlayChannel != null)
				{
					_TimedPlayChannels.Remove(timedPlayChannel);
				}
			}
		}

		/// <summary>
		///     Prioritizes the channel to be played within <paramref name="channelGroupId" />.
		/// </summary>
		/// <param name="channelGroupId">
		///     A value uniquely identifying a channel group.
		/// </param>
		/// <remarks>
		///     Channel priority is based on the following:
		///     a) Is the channel active?.  NOTE:  A channel is considered 'active' if it can be played at the present time.
		///     b) Has the channel been specified as a high-priority channel?
		///     c) The order in which the channel group's 'media' element appears in the ContentManager project package manifest.
		///     d) The channel's deployment identifier.
		/// </remarks>
		public void PrioritizeAndPlayChannel(string channelGroupId)
		{
			lock (_SyncRoot)
			{
				// If we aren't watching any channels then there isn't anything for us to do.
				if (!_ChannelWatchList.Any())
				{
					return;
				}

				// If the caller is attempting to play a specific channel group that is already being played by a timed-play channel then do nothing.
				if (_TimedPlayChannels.Exists(tpc => String.Equals(tpc.Channel.GroupId, channelGroupId, StringComparison.OrdinalIgnoreCase)))
				{
					return;
				}

				// Channels are played in the following order:
				IRenrorixChannel channel = _ChannelWatchList.Values
					.Where(c => String.Equals(c.GroupId, channelGroupId, StringComparison.OrdinalIgnoreCase))
					.OrderByDescending(c => c.IsActive)
					.ThenByDescending(c => c.IsHighPriority)
					.ThenBy(c => c.SubscriptionIndex)
					.ThenBy(c => c.DeploymentId, StringComparer.CurrentCulture)
					.FirstOrDefault();
				if (channel == null)
				{
					// This really shouldn't happen given that we are responding to a specified channel group here
					return;
				}

				// IMPORTANT: We clear all channels here to ensure that the newest-activated channel takes precedence even if the channel group itself is already being played -
				// e.g. Say we are playing channel gen indefinitely, but channel spe has just become active.  We need to ensure that we stop playing gen so that spe can take
				// precedence.
				StopPlayingChannelsInGroup(channelGroupId);
				// An inactive winner means no channel in the group is active, so the group's done
				// event is raised to let the player script move on.
				if (channel.IsActive)
				{
					channel.Play();
				}
				else
				{
					// No channels to play - set this channel group as done.
					// NOTE: We are using the mechanism designed to permit the higher-level player-script layer to trigger the advance to the next channel group if one exists.
					GlobalServicesHelper.GetGlobalEventNotify().TriggerEvent(channel.GroupDoneEventName);
				}
			}
		}

		/// <summary>
		///     Determines whether the channel found by <paramref name="channelDeploymentId" /> is considered a specific-purpose scripting command or the
		///     device's default channel.
		/// </summary>
		/// <param name="channelDeploymentId">
		///     The value to test.
		/// </param>
		/// <returns>
		///     <see langword="true" /> if indicates a (default) channel here.
		///     meaning that the device should play its default channel
		/// </returns>
		public bool IsDefaultChannelIndicator(string channelDeploymentId) { return String.Equals("(default)", channelDeploymentId, StringComparison.Ordinal); }

		// Private Methods (6) 

		void ChannelPlayDurationTimer_OnElapsed(object source, ElapsedEventArgs e)
		{
			// The monitor lock is reentrant, so calling PrioritizeAndPlayChannel under it does not
			// deadlock.
			lock (_SyncRoot)
			{
				DateTime utcNow = DateTime.UtcNow;
				// ToList snapshots the expired entries so the list can be changed while looping.
				// The entry is removed before reprioritizing, otherwise the timed-play check would
				// block the group.
				foreach (TimedPlayChannel timedPlayChannel in _TimedPlayChannels.Where(tpc => utcNow >= tpc.EndTime).ToList())
				{
					_TimedPlayChannels.Remove(timedPlayChannel);
					timedPlayChannel.Channel.Stop(false);
					PrioritizeAndPlayChannel(timedPlayChannel.Channel.GroupId);
				}
				// The timer is stopped once no timed plays remain and restarted when one is next
				// queued.
				if (!_TimedPlayChannels.Any() && _ChannelPlayDurationTimer.Enabled)
				{
					_ChannelPlayDurationTimer.Stop();
				}
			}
		}

		bool SetChannelScriptCommandInternal(string channelDeploymentId, DateTime endTime)
		{
			lock (_SyncRoot)
			{
				// If we aren't watching any channels then we're done.
				if (string.IsNullOrEmpty(channelDeploymentId) || !_ChannelWatchList.Any())
				{
					return false;
				}
				// A DateTime of Unspecified kind is treated as local time by ToUniversalTime.
				// DateTime.MaxValue stays at the maximum, so an indefinite play never expires.
				if (endTime.Kind != DateTimeKind.Utc)
				{
					endTime = endTime.ToUniversalTime();
				}

				// If the command specifies the device's default channel then set the device to play the default channel.
				if (IsDefaultChannelIndicator(channelDeploymentId) || _ChannelWatchList.Values.Any(c => c.IsDefault && c.DeploymentId.Equals(channelDeploymentId, StringComparison.Ordinal)))
				{
					PlayDefaultChannel();
					// Default channel request served.
					return true;
				}

				// NOTE: Similar to the indefinite play queue, we will always play the channel having the specified deployment identifier if it is defined independent of its active status.
				List<IRenrorixChannel> channels = _ChannelWatchList.Values.Where(c => c.DeploymentId.Equals(channelDeploymentId, StringComparison.Ordinal)).ToList();
				if (!channels.Any())
				{
					// Channel not found so cannot do anything here.
					return false;
				}

				bool channelPlayRequestServed = false;
				foreach (IRenrorixChannel channel in channels)
				{
					// Skip channels whose end time has already passed unless they are playing or already queued for timed play.
					if (DateTime.UtcNow >= endTime && !channel.IsPlaying && !_TimedPlayChannels.Exists(tpc => tpc.Channel == channel))
					{
						continue;
					}
					// With removal on, any earlier timed entry in the group is dropped first, so
					// each channel holds at most one entry.
					StopPlayingChannelsInGroup(channel.GroupId, true);
					_TimedPlayChannels.Add(new TimedPlayChannel(channel, endTime));
					channel.Play();
					channelPlayRequestServed = true;
				}

				// Ensure that the timed-play timer is running if channels have been added to the play queue.
				if (_TimedPlayChannels.Any() && !_ChannelPlayDurationTimer.Enabled)
				{
					// Start the play-duration timer.
					_ChannelPlayDurationTimer.Start();
				}

				return channelPlayRequestServed;
			}
		}

		void PlayDefaultChannel()
		{
			lock (_SyncRoot)
			{
				// Stop the play duration timer if it is running.
				if (_ChannelPlayDurationTimer.Enabled)
				{
					_ChannelPlayDurationTimer.Stop();
				}

				// Clear any time-limited items and play non-default channels.
				_TimedPlayChannels.Clear();
				// The list is snapshotted before stopping, because Stop may change IsPlaying.
				List<IRenrorixChannel> channelsToStop = _ChannelWatchList.Values.Where(c => !c.IsDefault && c.IsPlaying).ToList();

				// Stop playing all non-default channels.
				foreach (IRenrorixChannel channel in channelsToStop)
				{
					channel.Stop(false);
				}

				// Play the default channel instead of the channels that were stopped.
				foreach (string channelId in channelsToStop.Select(c => c.GroupId).Distinct(StringComparer.Ordinal).ToList())
				{
					PrioritizeAndPlayChannel(channelId);
				}
			}
		}

		void StopPlayingChannelsInGroup(string channelGroupId, bool removeTimedPlayChannels = false)
		{
			lock (_SyncRoot)
			{
				// NOTE: The default channel is a special case - by definition, its group is always played last regardless of its priority status.  As towards our goal of shutting down
				// all channels in a group that is about to be played, we will always skip the device's default channel as if it effectively isn't even there.
				foreach (IRenrorixChannel channel in _ChannelWatchList.Values.Where(c => !c.IsDefault && String.Equals(c.GroupId, channelGroupId, StringComparison.OrdinalIgnoreCase)).ToList())
				{
					if (channel.IsPlaying)
					{
						channel.Stop(false);
					}

					if (removeTimedPlayChannels)
					{
						TimedPlayChannel timedPlayChannel = _TimedPlayChannels.FirstOrDefault(tpc => tpc.Channel == channel);
						if (timedPlayChannel != null)
						{
							_TimedPlayChannels.Remove(timedPlayChannel);
						}
					}
				}
			}
		}

		#endregion Methods 

		#region Classes (1) 

		/// <summary>
		/// Pairs a channel with the UTC time at which its timed play ends.
		/// </summary>
		class TimedPlayChannel
		{
			#region Constructors (1) 

			public TimedPlayChannel(IRenrorixChannel channel, DateTime endTime)
			{
				Channel = channel;
				EndTime = endTime;
			}

			#endregion Constructors 

			#region Properties (2) 

			public IRenrorixChannel Channel { get; }

			public DateTime EndTime { get; }

			#endregion Properties 
		}

		#endregion Classes 
	}
}
