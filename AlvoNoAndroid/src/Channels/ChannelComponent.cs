using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using CommonShared;
using ContentManager.DataModel;
using ContentManager.Util;
using AlvoNo.Channels;
using log4net;
using Microsoft.Xna.Framework;
using RENRORIX.Contracts;
using RENRORIX.Contracts.Channels;
using RENRORIX.Engine;
using RENRORIX.RENRORIXDownload;

namespace AlvoNo.Channels
{
    /// <summary>
    /// Game component for one channel. Each Update polls the deployment ticket, then, only when
    /// subscribed, the attributes ticket and dynamic activation. The active state is
    /// _IsBroadcasting or _HasBeenDynamicallyActivated, and a change in either is reported once per
    /// frame to the channel service for the group.
    /// </summary>
    public class ChannelComponent : RENRORIX.GameComponent, IRenrorixChannel
    {
        /// <summary>
        /// Sixty seconds. Not used by this class itself; the interval comes from the subscription
        /// or from the deployment's suggested polling interval.
        /// </summary>
        public const int DefaultPollingIntervalMs = 60000;
        private const string TypeName = nameof(ChannelComponent);

        private readonly object _SyncRoot = new object();
        /// <summary>
        /// Signalled means idle. It is reset while a deployment load is running so that only one
        /// load happens at a time; callers of TryGetDeploymentContent wait on it.
        /// </summary>
        private ManualResetEvent _LoadDeploymentBusyEvent = new ManualResetEvent(true);
        /// <summary>
        /// Set by LoadDeployment once a deployment has been parsed. It is consumed and reset on the
        /// update thread, which then rebuilds the state that depends on the deployment.
        /// </summary>
        private ManualResetEvent _DeploymentLoadedEvent = new ManualResetEvent(false);
        /// <summary>
        /// Signalled means no attributes load is running. Reset for the length of each background
        /// load.
        /// </summary>
        private ManualResetEvent _LoadDeploymentAttributesBusyEvent = new ManualResetEvent(true);
        /// <summary>
        /// Starts true so the first Update after a ticket exists loads the deployment even if the
        /// ticket raises no update event. Also set again after a retryable I/O failure.
        /// </summary>
        private bool _ForceLoadDeployment = true;
        /// <summary>
        /// Starts true so the attributes are loaded once without waiting for an update event.
        /// </summary>
        private bool _ForceLoadDeploymentAttributes = true;
        // Channel element that describes the channel defined by the ID within this instance's subscription property.
        private Channel _Channel;
        // Asset ticket containing the post-processed (already decrypted and decompressed) assets from the channel manager.
        // The deployment ID is used as part of the hash value to retrieve these assets.
        private IAssetTicket _DeploymentAttributesTicket;
        /// <summary>
        /// Taken from the attributes file's IsPlaying flag. One of the two inputs to IsActive.
        /// </summary>
        private bool _IsBroadcasting;
        /// <summary>
        /// Set by the activation helper's callbacks. It keeps the channel active even when the
        /// server reports that it is not broadcasting.
        /// </summary>
        private bool _HasBeenDynamicallyActivated;
        /// <summary>
        /// Sticky flag, OR-ed from the loader and activation threads. It is cleared only by
        /// ResetActiveStateChanged, so a change is never lost between frames.
        /// </summary>
        private bool _ActiveStateChanged;
        // When the channel is activated and deactivated dynamically (using an activation URL against a content deployment file that
        // declares itself to do dynamic activation), these objects take over control of activating and deactivating the channel.
        private ChannelActivation _ChannelActivationHelper;
        // Deployment Id is based on the deployment's identifier, whereas the deployment URL is the deployment's relative path on the server.
        private ChannelDeploymentSubset _Deployment;
        /// <summary>
        /// Keyed by manifest file name with the default ordinal comparer. Removal of stale items,
        /// however, matches names ignoring case, so two names that differ only in case are both
        /// kept.
        /// </summary>
        private readonly ConcurrentDictionary<string, ChannelDeploymentContent> _DeploymentContentItems =
            new ConcurrentDictionary<string, ChannelDeploymentContent>();
        /// <summary>
        /// Latched to true when an asset URL cannot be built. It is never reset, so retrieval of
        /// both the deployment and the attributes stops for good.
        /// </summary>
        private bool _InvalidConnectionProperties;
        /// <summary>
        /// Set when the polling interval changes, so that the next check registers a new deployment
        /// ticket that uses the new interval.
        /// </summary>
        private bool _UpdateDeploymentTicket;
        private bool _UpdateDeploymentAttributesTicket;
        private int _DeploymentUpdateInterval;
        private bool _IsHighPriority;
        private IAssetUrl _DeploymentUrl;
        private IAssetTicket _DeploymenTicket;
        private bool _IsPlaying;
        private bool _IsDefault;

        #region Construction
        /// <summary>
        /// Initializes a new instance of the {@link ChannelComponent} class using the specified parameters.  The {@link DeploymentId} property
        /// is set with the deployment ID from the <paramref name="subscription">channel subscription</paramref>.
        /// </summary>
        /// <param name="parentScreen">The parent screen that will manage the lifecycle of this instance.</param>
        /// <param name="contentManager">The content manager for this instance.</param>
        /// <param name="subscription">The channel subscription used to retrieve information about the channel.</param>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentException"/>
        public ChannelComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, IRenrorixChannelSubscription subscription)
            : base(parentScreen, contentManager)
        {
            // This constructor requires a subscription with a reference ID, a deployment ID and
            // connection properties. A non-empty SubscriptionId then makes IsSubscribed true,
            // which enables attributes polling and activation.
            if (subscription == null)
            {
                throw new ArgumentNullException(nameof(subscription));
            }
            if (subscription.Subscription == null)
            {
                throw new ArgumentException($@"The {nameof(subscription)}'s '{nameof(subscription.Subscription)
                    }' property is null.", nameof(subscription));
            }
            if (string.IsNullOrEmpty(subscription.ChannelReferenceId))
            {
                throw new ArgumentException($@"The {nameof(subscription)}'s '{nameof(subscription.ChannelReferenceId)
                    }' property is null or empty-string.", nameof(subscription));
            }
            if (string.IsNullOrEmpty(subscription.Subscription.DeploymentId))
            {
                throw new ArgumentException($@"The {nameof(subscription)}'s '{nameof(subscription.Subscription)}.{nameof(
                    subscription.Subscription.DeploymentId)}' " + "property is null or empty-string.", nameof(subscription));
            }
            // Use the subscription information's connection properties in favor of the manual channel manager's connection properties since this allows
            // using a single CM to connect to subscribed channel's that connect to multiple ZalvaTro Server installations.
            if (subscription.Subscription.ConnectionProperties == null)
            {
                throw new ArgumentException($@"The {nameof(subscription)}'s '{nameof(subscription.Subscription)}.{nameof(
                    subscription.Subscription.ConnectionProperties)}' " + "property is null.", nameof(subscription));
            }

            ReferenceId = subscription.ChannelReferenceId;
            DeploymentId = subscription.Subscription.DeploymentId;
            SubscriptionId = subscription.Subscription.UniqueId.ToString();
            SubscriptionIndex = subscription.SubscriptionIndex;
            ConnectionProperties = subscription.Subscription.ConnectionProperties.ToZalvatroServicesConnectionProperties();
            // PollingInterval is in seconds. For example, 90 gives 90000 ms. Setting the property
            // here marks both tickets for renewal, because the value differs from 0.
            DeploymentUpdateInterval = (int)TimeSpan.FromSeconds(subscription.Subscription.PollingInterval).TotalMilliseconds;
            IsHighPriority = subscription.Subscription.IsHighPriority;
            // The trigger-processing group allows coordination of competing triggers from a group's channels. Only one channel will trigger at a time, and 
            // incoming triggers don't interrupt any other trigger-spawned actions. This property defines both the event triggered to start playing and 
            // the the event triggered when the group is done playing; also, this property is the UID of the group - the channel subscription "ID" that was enlisted.
            StartPlayingEventName = subscription.StartPlayingChannelEventName;
            GroupId = subscription.ChannelGroupId;
            GroupDoneEventName = subscription.ChannelGroupDoneEventName;
            DataHelper = subscription.DataHelper;
        }

        /// <summary>
        /// Initializes a new instance of the {@link ChannelComponent} class using the specified parameters.
        /// </summary>
        /// <param name="parentScreen">The parent screen that will manage the lifecycle of this instance.</param>
        /// <param name="contentManager">The content manager for this instance.</param>
        /// <param name="referenceId">The channel's content manifest reference identifier.</param>
        /// <param name="deploymentId">The channel's deployment identifier.</param>
        /// <param name="connectionProperties">The ZalvaTro server connection properties.</param>
        /// <exception cref="ArgumentNullException"/>
        public ChannelComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, string referenceId, string deploymentId, IZalvatroServicesConnectionProperties connectionProperties)
            : base(parentScreen, contentManager)
        {
            // Non-subscribed channel. SubscriptionId stays null, so IsSubscribed is false and only
            // the deployment is tracked. The polling interval stays 0 until a deployment supplies
            // one.
            if (string.IsNullOrEmpty(referenceId))
            {
                throw new ArgumentNullException(nameof(referenceId));
            }
            if (string.IsNullOrEmpty(deploymentId))
            {
                throw new ArgumentNullException(nameof(deploymentId));
            }
            if (connectionProperties == null)
            {
                throw new ArgumentNullException(nameof(connectionProperties));
            }

            ReferenceId = referenceId;
            DeploymentId = deploymentId;
            ConnectionProperties = connectionProperties;
        }
        #endregion

        /// <summary>
        /// Helper passed to the channel activation helper for expanding activation data.
        /// </summary>
        public IExpandingDataHelper DataHelper { get; set; }

        private ChannelDeploymentSubset Deployment
        {
            get
            {
                lock(_SyncRoot)
                {
                    return _Deployment;
                }
            }
            set
            {
                lock(_SyncRoot)
                {
                    _Deployment = value;
                }
            }
        }

        private bool InvalidConnectionProperties
        {
            get
            {
                lock(_SyncRoot)
                {
                    return _InvalidConnectionProperties;
                }
            }
            set
            {
                lock(_SyncRoot)
                {
                    _InvalidConnectionProperties = value;
                }
            }
        }

        private bool ForceLoadDeployment
        {
            get
            {
                lock(_SyncRoot)
                {
                    return _ForceLoadDeployment;
                }
            }
            set
            {
                lock(_SyncRoot)
                {
                    _ForceLoadDeployment = value;
                }
            }
        }

        private bool ForceLoadDeploymentAttributes
        {
            get
            {
                lock(_SyncRoot)
                {
                    return _ForceLoadDeploymentAttributes;
                }
            }
            set
            {
                lock(_SyncRoot)
                {
                    _ForceLoadDeploymentAttributes = value;
                }
            }
        }

        private bool UpdateDeploymentTicket
        {
            get
            {
                lock(_SyncRoot)
                {
                    return _UpdateDeploymentTicket;
                }
            }
            set
            {
                lock(_SyncRoot)
                {
                    _UpdateDeploymentTicket = value;
                }
            }
        }

        private bool UpdateDeploymentAttributesTicket
        {
            get
            {
                lock(_SyncRoot)
                {
                    return _UpdateDeploymentAttributesTicket;
                }
            }
            set
            {
                lock(_SyncRoot)
                {
                    _UpdateDeploymentAttributesTicket = value;
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            // The deployment is checked first, because dynamic activation needs _Channel, and
            // _Channel is set only after a deployment has loaded.
            CheckDeployment();
            if(IsSubscribed)
            {
                CheckDeploymentAttributes();
                CheckDynamicActivation();
                // If one channel from a group has changed state, notify the channel service to allow for priority triggering.
                if(ResetActiveStateChanged())
                {
                    // The service is told once for each change, because the flag is cleared by the
                    // read.
                    ChannelService.Instance.PrioritizeAndPlayChannel(GroupId);
                }
            }
            base.Update(gameTime);
        }

        #region IRenrorixUpdateable
        /// <summary>
        /// The central point of communication between a consuming class and this instance.  This class is associated with this instance of
        /// {@link DeploymentUrl}; setting the {@link DeploymentUrl} property retrieves a new ticket.  Disposing of the old ticket triggers this
        /// method.
        /// </summary>
        public override void SignalTicketOfItemReset()
        {
            // Passes the reset on to every ticket this channel owns, including the content items
            // and the activation helper.
            DeploymentTicket?.ItemReset();
            _DeploymentAttributesTicket?.ItemReset();
            foreach(ChannelDeploymentContent deploymentContent in _DeploymentContentItems.Values)
            {
                deploymentContent.Ticket?.ItemReset();
            }
            _ChannelActivationHelper?.SignalTicketOfItemReset();
        }
        #endregion
        #region IDisposable
        /// <summary>
        /// Disposes of any resources allocated by this instance.  Invokes {@link Cleanup()} to destroy any {@link IDisposable} properties set.
        /// </summary>
        public override void Dispose()
        {
            if(IsDisposed)
            {
                return;
            }

            Cleanup();

            base.Dispose();
        }
        #endregion

        #region IRenrorixChannel
        /// <summary>
        /// Gets this channel's reference identifier.
        /// </summary>
        public string ReferenceId { get; }

        /// <summary>
        /// Gets the unique identifier of the deployment of content associated with the channel.
        /// </summary>
        public string DeploymentId { get; }

        /// <summary>
        /// Gets the subscription's unique identifier, or <see langword="null"/> if the channel is not subscribed to a channel group.
        /// </summary>
        public string SubscriptionId { get; }

        /// <summary>
        /// Gets the channel's index within the subscription configuration.
        /// </summary>
        public int SubscriptionIndex { get; }

        public bool IsSubscribed => !string.IsNullOrEmpty(SubscriptionId);

        /// <summary>
        /// Gets or sets the rate (in milliseconds) that this instance receives updated status on a deployment.  A reasonable compromise
        /// is to check for changes every minute.  A change in the value signals that new deployment and deployment attributes tickets
        /// need to be retrieved using the new polling interval.
        /// </summary>
        public int DeploymentUpdateInterval
        {
            get
            {
                lock(_SyncRoot)
                {
                    return _DeploymentUpdateInterval;
                }
            }
            set
            {
                lock(_SyncRoot)
                {
                    // A ticket is renewed only on a real change, so setting the same value again
                    // leaves the current downloads alone. The flags are read by RetrieveDeployment
                    // and RetrieveDeploymentAttributes.
                    if(value != _DeploymentUpdateInterval)
                    {
                        // The ticket will release its storage, if any.  This will start a new download asynchronously.  The calling class
                        // can determine whether an update has occurred using the #Update() method.
                        UpdateDeploymentTicket = true;
                        UpdateDeploymentAttributesTicket = true;
                    }
                    _DeploymentUpdateInterval = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the priority status of this channel for decisions that take priority into consideration.  The subscription's priority settings
        /// will take first priority, otherwise the channel's priority settings will be used.
        /// </summary>
        public bool IsHighPriority
        {
            get
            {
                lock(_SyncRoot)
                {
                    return _IsHighPriority;
                }
            }
            set
            {
                lock(_SyncRoot)
                {
                    _IsHighPriority = value;
                }
            }
        }

        /// <summary>
        /// The connection to the server supplying content to the deployment.
        /// </summary>
        public IZalvatroServicesConnectionProperties ConnectionProperties { get; }

        public string StartPlayingEventName { get; }

        public string GroupId { get; }

        public string GroupDoneEventName { get; }

        /// <summary>
        /// URL to the channel's deployment - with content and service coordinates.
        /// </summary>
        public IAssetUrl DeploymentUrl
        {
            get
            {
                lock(_SyncRoot)
                {
                    return _DeploymentUrl;
                }
            }

            private set
            {
                lock(_SyncRoot)
                {
                    _DeploymentUrl = value;
                }
            }
        }

        /// <summary>
        /// This should be disposed prior to calling {@link RetrieveDeployment()}.  @see {@link DeploymentTicket} for more information.
        /// </summary>
        public IAssetTicket DeploymentTicket
        {
            get
            {
                lock(_SyncRoot)
                {
                    return _DeploymenTicket;
                }
            }

            private set
            {
                lock(_SyncRoot)
                {
                    _DeploymenTicket = value;
                }
            }
        }

        /// <summary>
        /// Whether this channel should be broadcasting based on the server's rules.
        /// </summary>
        public bool IsActive
        {
            get
            {
                lock(_SyncRoot)
                {
                    // Active if either the server reports broadcasting or an external activation
                    // is in effect.
                    return _IsBroadcasting || _HasBeenDynamicallyActivated;
                }
            }
        }

        /// <summary>
        /// Whether this channel is currently playing.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                lock(_SyncRoot)
                {
                    return _IsPlaying;
                }
            }
            private set
            {
                lock(_SyncRoot)
                {
                    _IsPlaying = value;
                }
            }
        }

        /// <summary>
        /// Whether this channel is the default playing channel.  Only one channel should be default; if this value is set to true, this instance should
        /// tell the other channels to return their default state to false.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                lock(_SyncRoot)
                {
                    return _IsDefault;
                }
            }
            set
            {
                lock(_SyncRoot)
                {
                    _IsDefault = value;
                }
            }
        }

        /// <summary>
        /// Attempts to retrieve the deployment defined by the {@link DeploymentId} property.  This method does nothing if either this instance is
        /// {@link IsDisposed disposed} or the {@link InvalidConnectionProperties} property is <see langword="true"/>.
        /// </summary>
        /// <returns>
        /// <see langword="true"/> if the {@link DeploymentTicket} property is not <see langword="null"/> or if the asset ticket is successfully 
        /// initialized with an instance of {@link IAssetTicket}, otherwise <see langword="false"/>.
        /// </returns>
        public bool RetrieveDeployment()
        {
            if(IsDisposed || InvalidConnectionProperties)
            {
                return false;
            }
            // Return the existing ticket.  Note that DeploymentUpdateInterval won't be used in this calculation, so the work required to recalculate
            // the storage path is avoided.
            if(DeploymentTicket != null && !UpdateDeploymentTicket)
            {
                return true;
            }
            UpdateDeploymentTicket = false;

            // Channel deployment files are not encrypted or compressed, so they can be created directly from the asset manager.  Asset manager stipulates
            // storage strategies for data processed using an AssetStrategy derivative.  Constructing the URL with numerous parameters leads to better
            // failover capability of the service in cases where the server is under heavy load or when there are communications problems.  There were
            // cases where excessive timeouts occurred from a single channel manager's requests during downloading larger numbers of files.
            IAssetUrl deploymentUrl = ZalvatroDownloadHelper.CreateAssetUrl(ConnectionProperties, DeploymentId, ZalvatroAssetType.ChannelDeployment);
            if(deploymentUrl == null)
            {
                // A null URL is taken to mean the connection properties are unusable. This stops
                // all later retrieval attempts.
                InvalidConnectionProperties = true;
                return false;
            }
            // Keep-updated together with force-updates makes the asset manager poll again every
            // DeploymentUpdateInterval ms and raise the ticket's update event.
            deploymentUrl.BehaviorInt = (int)(AssetBehaviors.DO_KEEPUPDATED | AssetBehaviors.FORCE_UPDATES);
            deploymentUrl.UpdateIntervalString = DeploymentUpdateInterval.ToString(CultureInfo.InvariantCulture);
            AssetManager.GetInstance().Register(deploymentUrl, out IAssetTicket channelTicket, false);

            // Do not dispose of the old ticket until the new one has been created because, if the new ticket ends up being
            // the same as the old ticket and the old ticket is disposed of first, then the ticket may be removed from the asset
            // manager's internal manifest and the ticket will be retrieved again instead of returning the generated ticket.
            IAssetTicket deploymentTicket = DeploymentTicket;
            // The URL and the ticket are swapped under one lock, so readers never see the new URL
            // paired with the old ticket.
            lock(_SyncRoot)
            {
                DeploymentUrl = deploymentUrl;
                DeploymentTicket = channelTicket;
            }
            deploymentTicket?.Dispose();

            return channelTicket != null; // will be null when TicketGenerator.CreateTicket returns null
        }

        /// <summary>
        /// Attempts to access the {@link IChannelDeploymentContent} that maps to the specified file name.
        /// </summary>
        /// <param name="fileName">The file name as it will be downloaded from the ZalvaTro server.</param>
        /// <param name="deploymentContent">Set to the deployment content specified (if it exists), otherwise <see langword="null"/>.</param>
        public bool TryGetDeploymentContent(string fileName, out IChannelDeploymentContent deploymentContent)
        {
            if(string.IsNullOrEmpty(fileName))
            {
                throw new System.ArgumentNullException(nameof(fileName));
            }
            deploymentContent = null;

            // The first call loads the deployment synchronously on the caller's thread. Later
            // calls wait up to 60 s for any background reload, and after that timeout they
            // continue with whatever data is present.
            if(Deployment == null)
            {
                InitiateLoadDeployment(false);
            }
            else
            {
                _LoadDeploymentBusyEvent.WaitOne(TimeSpan.FromSeconds(60));
            }
            if(Deployment != null)
            {
                // Items are built lazily here only if none exist yet. After that,
                // CheckDeploymentContentItems keeps them in sync on the update thread.
                if(Deployment.ContentManifest.Entries.Any() && _DeploymentContentItems.IsEmpty)
                {
                    // When first retrieving the channel deployment or when the channel's contents have been updated, there are no 
                    // deployment content items.  Once the channel's deployment is set, however, this section gets executed to populate the list.
                    CheckDeploymentContentItems();
                }
            }
            if(_DeploymentContentItems.TryGetValue(fileName, out ChannelDeploymentContent deploymentItem))
            {
                deploymentContent = deploymentItem;
            }

            return deploymentContent != null;
        }

        /// <summary>
        /// Releases this reference of the channel using the <see cref="ReferenceId"/> value.
        /// </summary>
        public void Release()
        {
            ChannelFactory.ReleaseChannel(ReferenceId);
        }

        /// <summary>
        /// Plays this channel.
        /// </summary>
        public void Play()
        {
            IsPlaying = true;
            if (!string.IsNullOrEmpty(StartPlayingEventName))
            {
                RENRORIXGameEngine.RENRORIXSystemEventNotify.TriggerEvent(StartPlayingEventName);
            }
        }

        /// <summary>
        /// Stops playing this channel.
        /// </summary>
        public void Stop(bool playMainDeployment = false)
        {
            IsPlaying = false;
            // The group-done event fires only when the caller asks for the main deployment to
            // resume.
            if (playMainDeployment && !string.IsNullOrEmpty(GroupDoneEventName))
            {
                RENRORIXGameEngine.RENRORIXSystemEventNotify.TriggerEvent(GroupDoneEventName);
            }
        }
        #endregion

        /// <summary>
        /// Checks the ticket to determine whether the deployment state should be updated.  This method does nothing if this instance is
        /// {@link IsDisposed disposed}; if the {@link DeploymentTicket} property is <see langword="null"/>, the deployment is retrieved.
        /// </summary>
        private void CheckDeployment()
        {
            if(IsDisposed)
            {
                return;
            }

            // Assuming the ticket exists, this class handles what can be calls from a tier 1 class.  Ensure that the ticket still exists.
            if(DeploymentTicket == null || UpdateDeploymentTicket)
            {
                RetrieveDeployment();
                return;
            }

            // WaitOne with a zero timeout polls the update event without blocking the game loop.
            if(ForceLoadDeployment || (DeploymentTicket.AssetUpdatEvent?.Event.WaitOne(TimeSpan.Zero) ?? false))
            {
                InitiateLoadDeployment(true);
            }
            else if(_DeploymentLoadedEvent.WaitOne(TimeSpan.Zero))
            {
                // Reset before use so that a load finishing during this block signals the next
                // frame.
                _DeploymentLoadedEvent.Reset();
                // On the set event, the _Deployment will change, so cleanup depending objects.
                CleanupChannelActivationHelper();
                // The result is used without a null check. The deployment is expected to contain
                // an entry for this DeploymentId.
                _Channel = Deployment.FindMachineByDeploymentId(DeploymentId);
                IsHighPriority = _Channel.IsHighPriority;
                // The server's suggested interval replaces the subscription's. If it differs, both
                // tickets are re-registered on the next frames.
                DeploymentUpdateInterval = (int)TimeSpan.FromSeconds(_Channel.SuggestedPollingInterval).TotalMilliseconds;

                CheckDeploymentContentItems();
            }
        }

        /// <summary>
        /// Checks the ticket to determine whether the deployment attributes state should be updated.  This method does nothing if this instance is
        /// {@link IsDisposed disposed}; if the attributes ticket is <see langword="null"/>, the deployment attributes are retrieved.
        /// </summary>
        private void CheckDeploymentAttributes()
        {
            if(IsDisposed)
            {
                return;
            }

            // Assuming the ticket exists, this class handles what can be calls from a tier 1 class.  Ensure that the ticket still exists.
            if(_DeploymentAttributesTicket == null || UpdateDeploymentAttributesTicket)
            {
                RetrieveDeploymentAttributes();
                return;
            }

            // This mirrors CheckDeployment, but the attributes are always loaded in the
            // background.
            if(ForceLoadDeploymentAttributes || _DeploymentAttributesTicket.AssetUpdatEvent?.Event.WaitOne(TimeSpan.Zero) == true)
            {
                LoadDeploymentAttributesAsync();
            }
        }

        /// <summary>
        /// Checks whether the channel should proceed with dynamic activation if the <see cref="ChannelActivation.Initialized"/> property 
        /// has been set by the activation helper.
        /// </summary>
        private void CheckDynamicActivation()
        {
            // This runs only for channels whose deployment declares dynamic activation, and only
            // once _Channel has been loaded.
            if(IsDisposed || _Channel?.IsDynamicallyActivated != true)
            {
                return;
            }

            if(_ChannelActivationHelper?.Initialized == true)
            {
                _ChannelActivationHelper.Update();
            }
            else
            {
                // Also runs again while the helper is still not initialized, so initialization is
                // retried every frame.
                InitializeChannelActivationHelper();
            }
        }

        /// <summary>
        /// Determines whether the <see cref="_ActiveStateChanged"/> field has been set and returns its value if true; after the value has been accessed,
        /// the flag is cleared.
        /// </summary>
        /// <returns><see langword="true"/> if the <see cref="_ActiveStateChanged"/> flag is set; otherwise; <see langword="false"/>.</returns>
        private bool ResetActiveStateChanged()
        {
            // Read and clear happen under one lock, so a change set by another thread between the
            // two is not lost.
            lock(_SyncRoot)
            {
                var returnValue = _ActiveStateChanged;
                if(_ActiveStateChanged)
                {
                    _ActiveStateChanged = false;
                }
                return returnValue;
            }
        }

        private void InitiateLoadDeployment(bool runAsynchronously)
        {
            if(IsDisposed)
            {
                return;
            }

            // A zero-timeout check of the busy event. If a load is already running, this request
            // is dropped, not queued.
            if(!_LoadDeploymentBusyEvent.WaitOne(TimeSpan.Zero))
            {
                return;
            }
            _LoadDeploymentBusyEvent.Reset();
            ForceLoadDeployment = false;
            // Set the event to pending so the trigger isn't missed
            DeploymentTicket?.AssetUpdatEvent?.Event.Reset();

            if(runAsynchronously)
            {
                Task.Run(LoadDeployment);
            }
            else
            {
                LoadDeployment();
            }
        }

        private void LoadDeployment()
        {
            if(IsDisposed)
            {
                return;
            }

            // A local copy, so that a ticket swap during the load does not change which ticket is
            // read.
            IAssetTicket deploymentTicket = DeploymentTicket;
            try
            {
                // Don't access the ticket's class properties in this try/catch block since the ticket may be disposed at any time outside
                // of this block - unless the ticket itself is checked before accessing any of its properties.
                string deploymentFilePath = deploymentTicket?.Storage.Path;
                // No file yet means the download has not finished. The load ends quietly, and the
                // next update event triggers it again.
                if(string.IsNullOrEmpty(deploymentFilePath) || !File.Exists(deploymentFilePath))
                {
                    return;
                }
                using(FileStream subsetFileStream = new FileStream(deploymentFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The second argument is the XML root element name that the deployment file is
                    // expected to use.
                    XmlSerializer xmlSerializer = SerializerBuilder.GetSerializer(typeof(ChannelDeploymentSubset), "SftpDeploymentData");
                    Deployment = xmlSerializer.Deserialize(subsetFileStream) as ChannelDeploymentSubset;
                }
                if(Deployment != null)
                {
                    // The null-conditional covers disposal racing with a background load, because
                    // Cleanup nulls the events.
                    _DeploymentLoadedEvent?.Set();
                }
                else
                {
                    _Log?.Error($"{TypeName}.{nameof(LoadDeployment)}: Unable to deserialize channel deployment.  Cast from file stream to "
                        + $"type {nameof(ChannelDeploymentSubset)} returned null.  {nameof(deploymentFilePath)}='{deploymentFilePath}'; "
                        + $"{nameof(DeploymentId)}='{DeploymentId}'");
                }
            }
            catch(IOException e)
            {
                // Corrupt our files as opposed to access errors and other temporary issues, such as parsing and data schema errors
                if(deploymentTicket?.Storage.IsError() != true)
                {
                    ForceLoadDeployment = true;
                }
                // Avoid I/O exceptions spammed in the log
                if (Logging.IsDebugEnabled)
                {
                    _Log?.Error(
                        $"{TypeName}.{nameof(LoadDeployment)}: IOException loading channel deployment.  {nameof(DeploymentId)}='{DeploymentId}'", e);
                }
            }
            catch(Exception e)
            {
                _Log?.Error(
                    $"{TypeName}.{nameof(LoadDeployment)}: Error loading channel deployment.  {nameof(DeploymentId)}='{DeploymentId}'", e);
            }
            finally
            {
                // Always signals idle again, including after a failure, so later loads are not
                // blocked.
                _LoadDeploymentBusyEvent?.Set();
            }
        }

        /// <summary>
        /// Scans the deployment and performs a couple of tasks: removes any deployment content items that no longer exist and ensures that the
        /// deployment content items are up-to-date.
        /// </summary>
        private void CheckDeploymentContentItems()
        {
            // Reconciles the content items with the manifest. Changed hashes re-retrieve in place,
            // new names are added, and names no longer listed are disposed.
            if(IsDisposed || InvalidConnectionProperties || Deployment == null)
            {
                return;
            }

            var contentManifestEntries = Deployment.ContentManifest.Entries;
            // Update the list with any new dynamically-added items or changed items and dispose of the content when an item is added or removed based on the
            // estimates that there are very few modifications, thereby few downloading of new content comparing to comparing to all the 
            // items that are already cached and of the same version that were downloaded already.
            foreach(ContentManifestEntry deploymentManifest in contentManifestEntries)
            {
                var fileName = deploymentManifest.FileName;
                // Entries without a file name cannot be keyed, so they are skipped.
                if(string.IsNullOrEmpty(fileName))
                {
                    continue;
                }
                if(_DeploymentContentItems.TryGetValue(fileName, out ChannelDeploymentContent deploymentContent))
                {
                    // An unchanged hash keeps the existing ticket and its cached download.
                    if(!deploymentContent.DeploymentManifest.Matches(deploymentManifest.HashValue))
                    {
                        deploymentContent.DeploymentManifest = deploymentManifest;
                        if(!deploymentContent.Retrieve())
                        {
                            // A failed re-retrieve drops the item. It is built again on a later
                            // pass as a new entry.
                            _DeploymentContentItems.TryRemove(fileName, out deploymentContent);
                            deploymentContent?.Dispose();
                        }
                    }
                }
                else
                {
                    deploymentContent = new ChannelDeploymentContent(deploymentManifest, ConnectionProperties);

                    // An item is added only if retrieval succeeded, so a failing entry is retried
                    // on every reconciliation.
                    if(deploymentContent.Retrieve())
                    {
                        _DeploymentContentItems.TryAdd(fileName, deploymentContent);
                    }
                }
            }

            // Cleanup deployment content objects that no longer exist as content trackers.
            IEnumerable<string> missingContentItemKeys = _DeploymentContentItems.Keys.Where(contentItemKey => !contentManifestEntries.Exists(manifestEntry => string.Equals(manifestEntry.FileName, contentItemKey, StringComparison.InvariantCultureIgnoreCase)));
            foreach(string contentItemKey in missingContentItemKeys)
            {
                if(_DeploymentContentItems.TryRemove(contentItemKey, out ChannelDeploymentContent channelContent))
                {
                    channelContent.Dispose();
                }
            }
        }

        /// <summary>
        /// Disposes the items before clearing them. Items left out of the dictionary would
        /// otherwise keep their tickets registered.
        /// </summary>
        private void CleanupDeploymentContentItems()
        {
            // Dispose of the deployment content items prior to retrieving the new deployment item
            foreach(ChannelDeploymentContent channelContent in _DeploymentContentItems.Values)
            {
                channelContent.Dispose();
            }
            _DeploymentContentItems.Clear();
        }

        private void CleanupChannelActivationHelper()
        {
            _ChannelActivationHelper?.Dispose();
            _ChannelActivationHelper = null;
        }

        /// <summary>
        /// Cleans this instance by disposing of its tickets.
        /// </summary>
        private void Cleanup()
        {
            // Everything is released before the events are nulled. Background loaders check for
            // null events in their final steps.
            DeploymentTicket?.Dispose();
            DeploymentTicket = null;
            _DeploymentAttributesTicket?.Dispose();
            _DeploymentAttributesTicket = null;

            CleanupDeploymentContentItems();

            CleanupChannelActivationHelper();

            _LoadDeploymentBusyEvent?.Dispose();
            _LoadDeploymentBusyEvent = null;
            _DeploymentLoadedEvent?.Dispose();
            _DeploymentLoadedEvent = null;
            _LoadDeploymentAttributesBusyEvent?.Dispose();
            _LoadDeploymentAttributesBusyEvent = null;
        }

        private void RetrieveDeploymentAttributes()
        {
            if(IsDisposed || InvalidConnectionProperties)
            {
                return;
            }
            // Return the existing ticket.  When it is disposed of, this member is set to close the connection and the 
            // new ticket is created.  Note that DeploymentUpdateInterval won't be used in this calculation, so the work required to recalculate
            // the storage path is avoided.
            if(_DeploymentAttributesTicket != null && !UpdateDeploymentAttributesTicket)
            {
                return;
            }
            UpdateDeploymentAttributesTicket = false;

            IAssetUrl deploymentAttributesUrl = ZalvatroDownloadHelper.CreateAssetUrl(ConnectionProperties,
                DeploymentId, ZalvatroAssetType.ChannelDeploymentAttributes);
            if(deploymentAttributesUrl == null)
            {
                InvalidConnectionProperties = true;
                return;
            }
            deploymentAttributesUrl.BehaviorInt = (int)(AssetBehaviors.DO_KEEPUPDATED | AssetBehaviors.FORCE_UPDATES);
            deploymentAttributesUrl.UpdateIntervalString = DeploymentUpdateInterval.ToString(CultureInfo.InvariantCulture);
            AssetManager.GetInstance().Register(deploymentAttributesUrl, out IAssetTicket channelTicket, false);

            // Do not dispose of the old ticket until the new one has been created because, if the new ticket ends up being
            // the same as the old ticket and the old ticket is disposed of first, then the ticket may be removed from the asset
            // manager's internal manifest and the ticket will be retrieved again instead of returning the generated ticket.
            var deploymentAttributesTicket = _DeploymentAttributesTicket;
            _DeploymentAttributesTicket = channelTicket;
            deploymentAttributesTicket?.Dispose();
        }

        private void LoadDeploymentAttributesAsync()
        {
            if(IsDisposed)
            {
                return;
            }

            if(!_LoadDeploymentAttributesBusyEvent.WaitOne(TimeSpan.Zero))
            {
                return;
            }
            _LoadDeploymentAttributesBusyEvent.Reset();
            ForceLoadDeploymentAttributes = false;
            // Set the event to pending so the trigger isn't missed
            _DeploymentAttributesTicket.AssetUpdatEvent?.Event.Reset();
            Task.Run(LoadDeploymentAttributes);
        }

        private void LoadDeploymentAttributes()
        {
            if(IsDisposed)
            {
                return;
            }

            try
            {
                // The ticket field is read directly, so a ticket swap during the load can move
                // this read to the new ticket.
                var attributesFilePath = _DeploymentAttributesTicket?.Storage.Path;
                if(string.IsNullOrEmpty(attributesFilePath) || !File.Exists(attributesFilePath))
                {
                    return;
                }
                DeploymentAttributes deploymentAttributes;
                using(FileStream subsetFileStream = new FileStream(attributesFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    XmlSerializer xmlSerializer = SerializerBuilder.GetSerializer(typeof(DeploymentAttributes), "DeploymentAttributes");
                    deploymentAttributes = (xmlSerializer.Deserialize(subsetFileStream) as DeploymentAttributes);
                }
                if(deploymentAttributes != null)
                {
                    lock(_SyncRoot)
                    {
                        // A flag is raised only on a real change. The OR keeps a change that has
                        // not yet been consumed.
                        _ActiveStateChanged |= (_IsBroadcasting != deploymentAttributes.IsPlaying);
                        _IsBroadcasting = deploymentAttributes.IsPlaying;
                    }
                }
                else
                {
                    _Log?.Error($"{TypeName}.{nameof(LoadDeploymentAttributes)}: Unable to deserialize channel deployment attributes.  Cast from file stream to "
                        + $"type {nameof(DeploymentAttributes)} returned null.  {nameof(attributesFilePath)}='{attributesFilePath}'; "
                        + $"{nameof(DeploymentId)}='{DeploymentId}'");
                }
            }
            catch(IOException e)
            {
                // Corrupt our files as opposed to access errors and other temporary issues, such as parsing and data schema errors
                if(_DeploymentAttributesTicket?.Storage.IsError() != true)
                {
                    ForceLoadDeploymentAttributes = true;
                }
                // Avoid I/O exceptions spammed in the log
                if(Logging.IsDebugEnabled)
                {
                    _Log?.Error(
                        $"{TypeName}.{nameof(LoadDeploymentAttributes)}: IOException loading channel deployment attributes.  {nameof(DeploymentId)}='{DeploymentId}'", e);
                }
            }
            catch(Exception e)
            {
                _Log?.Error($"{TypeName}.{nameof(LoadDeploymentAttributes)}: Error loading channel deployment attributes.  {nameof(DeploymentId)}='{DeploymentId}'", e);
            }
            finally
            {
                _LoadDeploymentAttributesBusyEvent.Set();
            }
        }

        /// <summary>
        /// Dynamically creates and configures the channel activation helper that handles the logic of activating and deactivating the channel based on an
        /// external activation source.
        /// </summary>
        private void InitializeChannelActivationHelper()
        {
            if(IsDisposed)
            {
                return;
            }

            if(_ChannelActivationHelper == null)
            {
                _ChannelActivationHelper = new ChannelActivation
                {
                    DataHelper = DataHelper,
                    OnChannelActivated = () =>
                    {
                        lock(_SyncRoot)
                        {
                            // A change is recorded only on the transition from not activated to
                            // activated.
                            _ActiveStateChanged |= !_HasBeenDynamicallyActivated;
                            _HasBeenDynamicallyActivated = true;
                        }
                    },
                    OnChannelDeactivated = () =>
                    {
                        lock(_SyncRoot)
                        {
                            // A change is recorded only on the transition from activated to not
                            // activated.
                            _ActiveStateChanged |= _HasBeenDynamicallyActivated;
                            _HasBeenDynamicallyActivated = false;
                        }
                    }
                };
            }
            // Refreshed on every initialization attempt, so the helper uses the latest polling
            // interval.
            _ChannelActivationHelper.ActivationUrlUpdateInterval = DeploymentUpdateInterval;
            if(_Channel.ActivationUrl != null)
            {
                // No tokens exist; if tokens do exist in the future, the deployment behavior will cause the content to be destroyed and the activation 
                // URL to be reloaded.
                _Channel.ActivationUrl.DeploymentBehavior = (DeploymentBehavior)(AssetBehaviors.DO_KEEPUPDATED | AssetBehaviors.FORCE_UPDATES);
            }
            _ChannelActivationHelper.Initialize(_Channel, TimeSource.Time);
        }
    }
}
