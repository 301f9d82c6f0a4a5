using RENRORIX.Engine;

namespace RENRORIX.Contracts.Channels
{
    /// <summary>
    /// An interface representing a target channel to be controlled by script commands.
    /// </summary>
    /// <remarks>
    /// Channels in this context represent the full state of an RENRORIX main deployment
    /// including the general structure of a playlist, and the details of the scenes
    /// and regions contained within, as well as the current state of any retained
    /// media objects.
    /// 
    /// The <see cref="ReferenceId"/> is a user provided value intended to identify
    /// a channel at script compile time, prior to the retrieval of channel deployment
    /// data, and the known logon credentials for the ZalvaTro server from which the 
    /// retrieval will take place.  However, at any time, the content and other data
    /// of the channels are identified by the <see cref="DeploymentId"/> assigned by
    /// the ZalvaTro server.
    /// 
    /// Once retrieved, the channel content can be played whenever convenient.
    /// 
    /// Media within a channel can be brought into focus and played at any time
    /// without the need to interrupt, or play any other intermediate channel contents,
    /// scenes, or scenarios, such as the main application playlist.
    /// </remarks>
    public interface IRenrorixChannel
    {
        /// <summary>
        /// ReferenceId is chosen by the user before retrieval, while DeploymentId is assigned by
        /// the server; content lookups key on the deployment id, not the reference id.
        /// </summary>
        string ReferenceId    { get; }
        string DeploymentId   { get; }
        string SubscriptionId { get; }

        /// <summary>
        /// An index assigned to the channel to distinguish it from other channel
        /// internals when debugging.
        /// </summary>
        /// <remarks>
        /// Subscription index is unique to each channel instance, and can be used
        /// to help track down the individual channel producing a specific
        /// command-stream script command event or event switch case, since all 
        /// channel contents and states referenced and produced by a channel command 
        /// stream would be loaded and applied into the channel object scope at the 
        /// time the event or event switch handler is invoked by that channel.
        /// </remarks>
        int  SubscriptionIndex { get; }

        /// <summary>
        /// Indicates this channel has been activated from within a script, and
        /// is being used by a script for channel scripting.  The subscribing 
        /// script takes ownership of the channel and controls when and how
        /// channel script runs.
        /// </summary>
        /// <remarks>
        /// When a channel is played within as script, the subscribed script
        /// prevents certain unsafe operations from being carried out against
        /// the channel.
        /// </remarks>
        bool IsSubscribed { get; }

        /// <summary>
        /// Controls the interval in milliseconds, by which this channel's 
        /// contents are checked against the content on the server, and updated
        /// when it has expired.
        /// </summary>
        /// <remarks>
        /// Set this value to zero to inhibit any update checks.
        /// Set this value to a negative number to use the main deployment 
        /// channel update check frequency configured from the main deployment 
        /// channel list.  This is the default behavior.
        /// </remarks>
        int  DeploymentUpdateInterval { get; set; }

        /// <summary>
        /// Indicates that any scripted engine events within the channel
        /// contents should take priority over other simultaneous engine
        /// events.
        /// </summary>
        bool IsHighPriority { get; }

        /// <summary>
        /// Server logon details used when this channel's deployment is retrieved.
        /// </summary>
        IZalvatroServicesConnectionProperties ConnectionProperties { get; }

        /// <summary>
        /// If non-empty, the name of the event which triggers channel 
        /// playback from the main command-stream.  If empty, playback
        /// starts from the channel script command following the 
        /// channel command, as a calling sequence.
        /// </summary>
        string StartPlayingEventName { get; }

        /// <summary>
        /// A group assignment for pair-keyed event names used by the channel to
        /// signal exit from the channel to the main command stream.
        /// </summary>
        /// <remarks>
        /// If IsSubscribed is FALSE, then this property is ignored.
        /// 
        /// When not empty, take precedence over the <see cref="GroupDoneEventName"/>.
        /// </remarks>
        string GroupId { get; }

        /// <summary>
        /// The name of the event which triggers playback return to the main
        /// command stream.
        /// </summary>
        /// <remarks>
        /// If empty, then GroupId is used to create PlaylistDone and ChannelDone
        /// events using the group Id to distinguish the event names. 
        /// 
        /// If this value is not empty, then playback will always use this event name 
        /// to trigger return to the the main command stream.  In this case, the call
        /// point in the script where the channel command is encountered, is the same
        /// when playback of the channel completes.
        /// 
        /// If IsSubscribed is FALSE, then this property is ignored.
        /// </remarks>
        string GroupDoneEventName { get; }

        /// <summary>
        /// The location and ticket of the retrieved deployment; these go with DeploymentId rather
        /// than with ReferenceId.
        /// </summary>
        IAssetUrl DeploymentUrl { get; }

        IAssetTicket DeploymentTicket { get; }

        /// <summary>
        /// Play and Stop both check this flag first and do nothing when the channel is not active.
        /// </summary>
        bool IsActive { get; }

        bool IsPlaying { get; }

        /// <summary>
        /// Settable, so the default status can change after the channel is created.
        /// </summary>
        bool IsDefault { get; set; }

        /// <summary>
        /// Retrieval must happen before content lookups or playback, since the channel content is
        /// only known once the deployment has been retrieved.
        /// </summary>
        bool RetrieveDeployment();

        /// <summary>
        /// Follows the Try pattern: the out value is meaningful only when the call returns true.
        /// </summary>
        bool TryGetDeploymentContent(string fileName, out IChannelDeploymentContent deploymentContent);

        /// <summary>
        /// Releases the channel; separate from Stop, which ends playback and frees the resources
        /// held during the play.
        /// </summary>
        void Release();

        /// <summary>
        /// Start playback of the channel, from the playlist start event.
        /// Channel, and it's content in it's entirety.
        /// </summary>
        /// <remarks>
        /// This method does nothing and returns if the channel is not active, or is already playing.
        /// </remarks>
        void Play();

        /// <summary>
        /// Stops playback of the channel, and releases all resources retained by the
        /// channel during the play.
        /// </summary>
        /// <remarks>
        /// This method does nothing if the channel is not active, or is not playing.
        /// </remarks>
        void Stop(bool playMainDeployment = false);
    }
}
