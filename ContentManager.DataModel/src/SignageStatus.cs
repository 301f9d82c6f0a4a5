#region Using

using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using ContentManager.Util;
using static global::Logging;
using XmlSerializerAlias = System.Xml.Serialization.XmlSerializer;
using XmlIgnoreAttribute = System.Xml.Serialization.XmlIgnoreAttribute;
#endregion

namespace ContentManager.DataModel
{
    #region Types

    /// <summary>
    /// Provides the status information for a Digital Signage host.
    /// </summary>
    [DataContract]
    public class SignageStatus
    {
        #region Constructor

        /// <summary>
        /// Intializes a new instance of the class.
        /// </summary>
        public SignageStatus()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// The object implementing synchronization for this instance.
        /// </summary>
        object _lock
        {
            // Every property locks this one object. Assign and Serialize take the same lock, so
            // they run as one step with respect to the setters.
            get { return _Lock; }
        }

        /// <summary>
        /// The version of the player associated with the host.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// </remarks>
        [DataMember]
        public string Version
        {
            get
            {
                lock(_lock)
                    return _version;
            }

            set
            {
                lock(_lock)
                    _version = value;
            }
        }

        /// <summary>
        /// The host name of the machine associated with the host.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// </remarks>
        [DataMember]
        public string HostName
        {
            get
            {
                lock(_lock)
                    return _hostName;
            }

            set
            {
                lock(_lock)
                    _hostName = value;
            }
        }

        /// <summary>
        /// The first of possibly many IP addresses assigned to the host.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// </remarks>
        [DataMember]
        public string IpAddress
        {
            get
            {
                lock(_lock)
                    return _ipAddress;
            }

            set
            {
                lock(_lock)
                    _ipAddress = value;
            }
        }
     
        /// <summary>
        /// The MAC address of the machine associated with the host.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// </remarks>
        [DataMember]
        public string MacAddress
        {
            get
            {
                lock(_lock)
                    return _macAddress;
            }

            set
            {
                lock(_lock)
                    _macAddress = value;
            }
        }
        /// <summary>
        /// The type of display associated with the host.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// </remarks>
        [DataMember]
        public MachineDisplayType DisplayType
        {
            get
            {
                lock(_lock)
                    return _displayType;
            }

            set
            {
                lock(_lock)
                    _displayType = value;
            }
        }

        /// <summary>
        /// Whether the player automatically controls the associated signage display power.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// </remarks>
        [DataMember]
        public bool AutoDisplayPower
        {
            get
            {
                lock(_lock)
                    return _autoDisplayPower;
            }

            set
            {
                lock(_lock)
                    _autoDisplayPower = value;
            }
        }

        [DataMember]
        public bool AutoReboot
        {
            get
            {
                lock ( _lock )
                    return _autoReboot;
            }

            set
            {
                lock ( _lock )
                    _autoReboot = value;
            }
        }

        /// <summary>
        /// Whether the player is currently running.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// </remarks>
        [DataMember]
        public bool PlayerRunning
        {
            get
            {
                lock(_lock)
                    return _playerRunning;
            }

            set
            {
                lock(_lock)
                    _playerRunning = value;
            }
        }

        /// <summary>
        /// The current volume level of the player.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// </remarks>
        [DataMember]
        public int VolumeLevel
        {
            get
            {
                lock(_lock)
                    return _volumeLevel;
            }

            set
            {
                lock(_lock)
                    _volumeLevel = value;
            }
        }

        /// <summary>
        /// When this status was last updated.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// </remarks>
        [DataMember]
        public DateTime WhenUpdated
        {
            get
            {
                lock(_lock)
                    return _whenUpdated;
            }

            set
            {
                // Stored as UTC so hosts in different zones compare alike. ToString converts back
                // with ToLocalTime. A value of unspecified kind is treated as local time by
                // ToUniversalTime.
                lock(_lock)
                    _whenUpdated = value.ToUniversalTime();
            }
        }

        /// <summary>
        /// The message of the last error associated with the host.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// </remarks>
        [DataMember]
        public string LastErrorMessage
        {
            get
            {
                lock(_lock)
                    return _lastErrorMessage;
            }

            set
            {
                lock(_lock)
                    _lastErrorMessage = value;
            }
        }

        /// <summary>
        /// The last time the last error associated with the host occurred.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// </remarks>
        [DataMember]
        public DateTime LastErrorTime
        {
            get
            {
                lock(_lock)
                    return _lastErrorTime;
            }

            set
            {
                lock(_lock)
                    _lastErrorTime = value.ToUniversalTime();
            }
        }

        /// <summary>
        /// The last item of content played.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// </remarks>
        public PlayedContent LastContentPlayed
        {
            get
            {
                lock(_lock)
                    return _lastContentPlayed;
            }

            set
            {
                lock(_lock)
                    _lastContentPlayed = value;
            }
        }
    
        /// <summary>
        /// Whether the host should attempt to send logs.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// </remarks>
        [DataMember]
        public bool WantSendLogs
        {
            get
            {
                lock(_lock)
                    return _wantSendLogs;
            }

            set
            {
                lock(_lock)
                    _wantSendLogs = value;
            }
        }

        /// <summary>
        /// When the last set of logs was periodically sent to the server or to which logs were appended.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// </remarks>
        [DataMember]
        public DateTime WhenLogsLastSent
        {
            get
            {
                lock(_lock)
                    return _whenLogsLastSent;
            }

            set
            {
                lock(_lock)
                    _whenLogsLastSent = value.ToUniversalTime();
            }
        }

        /// <summary>
        /// Whether the host should attempt to send the status object to the service.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// </remarks>
        [DataMember]
        public bool WantSendStatus
        {
            get
            {
                lock(_lock)
                    return _wantSendStatus;
            }

            set
            {
                lock(_lock)
                    _wantSendStatus = value;
            }
        }

        /// <summary>
        /// The interval to send status updates to the web service.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// <para>This property is the authoritative value for serialization by the web services.  It XML-ignores
        /// this TimeSpan property because of the downlevel XML serialization conventions used by the Digital Signage
        /// player.  This property is the runtime API of record for the player and other internal web service clients.</para>
        /// </remarks>
        [DataMember]
        [XmlIgnore]
        public TimeSpan SendStatusInterval
        {
            get
            {
                lock(_lock)
                    return _sendStatusInterval;
            }

            set
            {
                // Intervals below one second are raised to one second, so zero or negative values
                // never reach the sender. For example, 500 ms becomes 1 s.
                TimeSpan second = TimeSpan.FromSeconds(1);
                if (value < second)
                    value = second;

                lock(_lock)
                    _sendStatusInterval = value;
            }
        }

        /// <summary>
        /// The ticks of the time at which the interval to send status updates to the web service.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// <para>This property is serialized as the downlevel interval serialization convention for the Digital Signage
        /// player.  This property has dependencies in the Configuration user interface (WinPlayerConfig),
        /// the Management Console (Ia81kAdmin), and the Service (IGTFWISERVICE2).</para>
        /// </remarks>
        public long SendStatusIntervalTicks
        {
            get
            {
                // Monitor locks are reentrant, so taking _lock here and again inside
                // SendStatusInterval on the same thread does not deadlock.
                lock(_lock)
                    return SendStatusInterval.Ticks;
            }

            set
            {
                // Zero or negative tick counts are ignored and the current interval is kept. The
                // TimeSpan setter instead raises small values to one second.
                if (value > 0)
                {
                    lock(_lock)
                        SendStatusInterval = TimeSpan.FromTicks(value);
                }
            }
        }

        /// <summary>
        /// Whether the host should attempt to send a screenshot.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// </remarks>
        [DataMember]
        public bool WantSendScreenshot
        {
            get
            {
                lock(_lock)
                    return _wantSendScreenshot;
            }

            set
            {
                lock(_lock)
                    _wantSendScreenshot = value;
            }
        }

        #region Display Configuration

        /// <summary>
        /// The EDID maximum size of the display, defaulting to <see cref="Size.Empty"/>.
        /// </summary>
        [DataMember]
        public Size ScreenSize
        {
            get
            {
                lock(_lock)
                    return _screenSize;
            }

            set
            {
                lock(_lock)
                {
                    _screenSize = value;
                }
            }
        }

        /// <summary>
        /// The ticker pixels per second at which to move across the display.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// </remarks>
        [DataMember]
        public int TickerSpeed
        {
            get
            {
                lock(_lock)
                    return _tickerSpeed;
            }

            set
            {
                // Clamped into MinimumTickerSpeed..MaximumTickerSpeed (50..1000 pixels per
                // second). For example, 20 becomes 50 and 5000 becomes 1000.
                if (value < MinimumTickerSpeed)
                    value = MinimumTickerSpeed;
                else if (value > MaximumTickerSpeed)
                    value = MaximumTickerSpeed;

                lock(_lock)
                    _tickerSpeed = value;
            }
        }

        /// <summary>
        /// The hot spot sequences the Player instance may use.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// </remarks>
        [DataMember]
        public PlayerHotSpotSequence[] HotSpots
        {
            get
            {
                lock(_lock)
                    return _hotSpots;
            }

            set
            {
                lock(_lock)
                    _hotSpots = value;
            }
        }

        /// <summary>
        /// Determines whether the specified hot spot sequence is for showing the Configuration dialog
        /// </summary>
        /// <param name="hs"></param>
        /// <returns></returns>
        public static bool IsConfigurationDialogHotSpot(PlayerHotSpotSequence hs)
        {
            // Surrounding white space and letter case are ignored. A hot spot whose script is null
            // never matches.
            return hs.Script != null
                && string.Equals(hs.Script.Trim(), ShowConfigurationDialogScript, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// The string enables the user to show the configuration dialog via a touch-screen hotspot.
        /// </summary>
        public const string ShowConfigurationDialogScript = "Player.ShowConfigurationDialog();";

        /// <summary>
        /// The access code required to show the configuration dialog.
        /// </summary>
        [DataMember]
        public string AccessCode
        {
            get
            {
                lock(_lock)
                    return _accessCode;
            }

            set
            {
                lock(_lock)
                    _accessCode = value;
            }
        }

        #endregion
        
        #region Player Configuration

        /// <summary>
        /// Whether the host uses a separate desktop rather than the interactive desktop.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// </remarks>
        [DataMember]
        public bool UseSeparateDesktop
        {
            get
            {
                lock(_lock)
                    return _useSeparateDesktop;
            }

            set
            {
                lock(_lock)
                    _useSeparateDesktop = value;
            }
        }
 
        /// <summary>
        /// The size and placement of the Player window, defaulting to a size of <see cref="Size.Empty"/> and location <see cref="Point.Empty"/>.
        /// </summary>
        [DataMember]
        public Rectangle PlayerBounds
        {
            get
            {
                lock(_lock)
                    return _playerBounds;
            }

            set
            {
                lock(_lock)
                    _playerBounds = value;
            }
        }
     
        /// <summary>
        /// The age at which a media file is considered stale.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        ///     <para>This property is the authoritative value for serialization by the web services.  It XML-ignores
        ///     this TimeSpan property because of the downlevel XML serialization conventions used by the Digital Signage
        ///     player.  This property is the runtime API of record for the player and other internal web service clients.</para>
        /// </remarks>
        [XmlIgnore]
        public TimeSpan ContentAgeThreshold
        {
            get
            {
                lock(_lock)
                    return _contentAgeThreshold;
            }

            set
            {
                lock(_lock)
                    _contentAgeThreshold = value;
            }
        }

        /// <summary>
        /// The ticks of the tiome at which a media file is considered stale.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        ///     <para>This property is serialized as the downlevel interval serialization convention for the Digital Signage
        /// player.  This property has dependencies in the Configuration user interface (WinPlayerConfig),
        /// the Management Console (Ia81kAdmin), and the Service (IGTFWISERVICE2).</para>
        /// </remarks>
        [DataMember]
        public long ContentAgeThresholdTicks
        {
            get
            {
                lock(_lock)
                    return ContentAgeThreshold.Ticks;
            }

            set
            {
                // Any tick count, including zero or negative, is taken as given.
                lock(_lock)
                    ContentAgeThreshold = TimeSpan.FromTicks(value);
            }
        }
        
        #region Advanced Player Configuration

        /// <summary>
        /// Whether to periodically log a screen snapshot as a diagnostic.
        /// </summary>
        [DataMember]
        public bool LogScreenSnapshot
        {
            get
            {
                lock(_lock)
                    return _logScreenSnapshot;
            }

            set
            {
                lock(_lock)
                    _logScreenSnapshot = value;
            }
        }

      /// <summary>
        /// Whether to the agent has found the arrival interval of a USB barcode reader, or keyboard device, to be sufficiently frequent be so designated as a keyboard wedge.
        /// </summary>
        [DataMember]
        public bool IsKeyboardWedgePresent
        {
           get
           {
                lock(_lock)
                    return _isKeyboardWedgePresent;
           }
           set
           {
               lock(_lock)
                    _isKeyboardWedgePresent = value;
           }
        }

        /// <summary>
        /// Whether to periodically log interactions with the keyboard wedge.
        /// </summary>
        [DataMember]
        public bool LogKeyboardWedge
        {
            get
            {
                lock(_lock)
                    return _logKeyboardWedge;
            }

            set
            {
                lock(_lock)
                    _logKeyboardWedge = value;
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Last time the active configuration changed.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// </remarks>
        [DataMember]
        public DateTime ActiveConfigurationChanged
        {
            get
            {
                lock ( _lock )
                    return _activeConfigurationChanged;
            }
            set
            {
                lock ( _lock )
                    _activeConfigurationChanged = value.ToUniversalTime ( );
            }
        }

        /// <summary>
        /// Name of the active configuration.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// </remarks>
        [DataMember]
        public string ActiveConfiguration
        {
            get
            {
                lock ( _lock )
                    return _activeConfiguration;
            }
            set
            {
                lock ( _lock )
                    _activeConfiguration = value;
            }
        }

        /// <summary>
        /// The platform of the player.
        /// </summary>
        /// <remarks>
        ///     <para>This property is synchronized for thread-safe use.</para>
        /// </remarks>
        [DataMember]
        public string PlayerPlatform
        {
            get
            {
                lock ( _lock )
                    return _playerPlatform;
            }
            set
            {
                lock ( _lock )
                    _playerPlatform = value;
            }
        }

        /// <summary>
        /// Converts the value of this instance to its equivalent string representation.
        /// </summary>
        /// <returns>The string representation of the value.</returns>
        public override string ToString()
        {
            // Times are shown in local time. The last-content and last-error lines appear only
            // when there is something to show.
            return "Status last updated: " + WhenUpdated.ToLocalTime()
                + "\nPlayer version: " + Version
                + "\nHost name: " + HostName
                + "\nIP address: " + IpAddress
                + (LastContentPlayed == null
                ? String.Empty
                : "\nLast content played: '" + LastContentPlayed.Name + "' on " + LastContentPlayed.When.ToLocalTime())
                + (String.IsNullOrEmpty(LastErrorMessage)
                ? String.Empty
                : "\nLast error: '" + LastErrorMessage + "' on " + LastErrorTime.ToLocalTime());
        }

        /// <summary>
        /// Copies the specified instance to this instance.
        /// </summary>
        /// <param name="source">The instance to copy.</param>
        public virtual void Assign(SignageStatus source)
        {
            // Shortcut.
            if (this == source) return;

            // A shared lock serializes all copies, and of the instance locks only this one is held.
            // The source is read through its own synchronized getters, one property at a time.
            lock ( _assignLock )
            lock ( _lock )
            {
                _autoDisplayPower = source.AutoDisplayPower;
                _autoReboot = source.AutoReboot;
                // The played-content object is shared with the source, not copied, unlike the hot
                // spots below.
                _lastContentPlayed = source.LastContentPlayed;
                _lastErrorMessage = source.LastErrorMessage;
                _lastErrorTime = source.LastErrorTime;
                _playerRunning = source.PlayerRunning;
                _version = source.Version;
                _volumeLevel = source.VolumeLevel;
                _whenUpdated = source.WhenUpdated;
                _hostName = source.HostName;
                _ipAddress = source.IpAddress;

                _displayType = source.DisplayType;

                _wantSendLogs = source.WantSendLogs;
                _whenLogsLastSent = source.WhenLogsLastSent;
                _wantSendStatus = source.WantSendStatus;
                _sendStatusInterval = source.SendStatusInterval;
                _wantSendScreenshot = source.WantSendScreenshot;
                _screenSize = source.ScreenSize;
                _tickerSpeed = source.TickerSpeed;
                _accessCode = source.AccessCode;

                // A null source array stays null here.
                if ( source.HotSpots == null )
                    _hotSpots = null;
                else
                {
                    // Each hot spot sequence is cloned, so later edits to one instance's sequences
                    // do not show in the other.
                    _hotSpots = new PlayerHotSpotSequence[ source.HotSpots.Length ];
                    for ( int i = 0 ; i < _hotSpots.Length ; ++i )
                        _hotSpots[ i ] = ( PlayerHotSpotSequence ) source.HotSpots[ i ].Clone ( );
                }

                _useSeparateDesktop = source.UseSeparateDesktop;
                _playerBounds = source.PlayerBounds;
                _contentAgeThreshold = source.ContentAgeThreshold;
                _logScreenSnapshot = source.LogScreenSnapshot;
                _isKeyboardWedgePresent = source.IsKeyboardWedgePresent;
                _logKeyboardWedge = source.LogKeyboardWedge;
                _macAddress = source.MacAddress;

                _activeConfigurationChanged = source.ActiveConfigurationChanged;
                _activeConfiguration = source.ActiveConfiguration;
                _playerPlatform = source.PlayerPlatform;
            }
        }

        public void Serialize(FileStream stream, XmlSerializer<SignageStatus> serializer)
        {
            // Holding the lock makes setters wait until the whole instance is written, so the
            // stream gets one consistent state.
            lock ( _lock )
            {
                serializer.ToStream(this, stream);
            }
        }

        #region Constants

        /// <summary>
        /// Represents the URI of a service to download content via a DynamicUrl.
        /// </summary>
        public static readonly string DefaultZalvatroServicesUrl = "http://signage.example";

        /// <summary>
        /// The lower bounds limit of the ticker speed or performance.
        /// </summary>
        public static readonly int MinimumTickerSpeed = 50;

        /// <summary>
        /// The upper bounds limit of the ticker speed or performance.
        /// </summary>
        public static readonly int MaximumTickerSpeed = 1000;

        /// <summary>
        /// The lower bounds limit of the ticker performance.
        /// </summary>
        public static readonly int MinimumTickerPerformance = 0;

        /// <summary>
        /// The upper bounds limit of the ticker performance.
        /// </summary>
        public static readonly int MaximumTickerPerformance = 100;

        /// <summary>
        /// The lower bounds limit of the video volume.
        /// </summary>
        public static readonly int MinimumVolume = 0;

        /// <summary>
        /// The upper bounds limit of the video volume.
        /// </summary>
        public static readonly int MaximumVolume = 100;

        #endregion

        #region Member Variables

        /// <summary>
        /// The object implementing synchronization for this instance.
        /// </summary>
        object _Lock = new object();

        /// <summary>
        /// Serializes calls to Assign across all instances.
        /// </summary>
        private static readonly object _assignLock = new object();

        private bool _autoDisplayPower;
        private DateTime _autoDisplayPowerOffTime = DateTime.MinValue;
        private DateTime _autoDisplayPowerOnTime = DateTime.MinValue;
        private bool _autoReboot;
        private DateTime _autoRebootTime = DateTime.MinValue;
        private PlayedContent _lastContentPlayed;
        private string _lastErrorMessage;
        private DateTime _lastErrorTime = DateTime.MinValue;
        private bool _playerRunning = true;
        private string _version = String.Empty;
        /// <summary>
        /// -1 lies outside MinimumVolume..MaximumVolume.
        /// </summary>
        private int _volumeLevel = -1;
        /// <summary>
        /// Set at construction, in UTC like every value the setter stores.
        /// </summary>
        private DateTime _whenUpdated = DateTime.UtcNow;
        private string _hostName = String.Empty;
        private string _ipAddress = String.Empty;
        private string _displayPort = String.Empty;
        private MachineDisplayType _displayType;
        private bool _wantSendLogs;
        private DateTime _whenLogsLastSent = DateTime.MinValue;
        private bool _wantSendStatus;
        /// <summary>
        /// Default of 30 minutes, well above the one-second floor enforced by the setter.
        /// </summary>
        private TimeSpan _sendStatusInterval = TimeSpan.FromMinutes(30);
        private DateTime _checkForUpdateTime = DateTime.Today.Add(TimeSpan.FromMinutes(30));
        private bool _wantSendScreenshot;
        private Size _screenSize = Size.Empty;
        private int _tickerSpeed = 100;
        private PlayerHotSpotSequence[] _hotSpots;
        private string _accessCode;

        private bool _useSeparateDesktop = true;
        private Rectangle _playerBounds = new Rectangle ( 0, 0, 292, 273 ); 
        private TimeSpan _contentAgeThreshold = TimeSpan.FromDays(60);
        private bool _logScreenSnapshot;
        private bool _isKeyboardWedgePresent = false;
        private bool _logKeyboardWedge;
        private string _macAddress;

        private TimeSpan _screenSnapshotInterval = TimeSpan.FromHours(2);
        private DateTime _whenSoftwareUpdateLastChecked = DateTime.MinValue;

        private string _monitorSerialNumber = string.Empty;
        private DateTime _activeConfigurationChanged = DateTime.MinValue;
        private string _activeConfiguration = string.Empty;
        private string _purgeContentFolder = string.Empty;
        private string _playerPlatform = string.Empty;

        #endregion
        #endregion
    }
    #endregion
}
