/*
 * Video content item whose settings are a loop count, a navigation panel mode, a preferred player,
 * a mute flag and a scale mode, with each change going through ProcessChange with a label. The
 * navigation mode is stored as the enum's name string and parsed back on read. Two static helpers
 * turn panel modes and player types into display text and throw for values they do not know. Its
 * default duration is zero, and Assign copies each of these settings after the base state.
 */
using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    public class VideoContent:InteractiveContent
    {
        private VideoPlayerType _preferredPlayer;
        private bool            _audioMuted;
        // setting to 1 to be consistent with default loops value.
        private int             _loopTimes = 1;
        /// <summary>
        /// Holds the enum name rather than the value, starting as the name of NOPANEL.
        /// </summary>
        private string _serializableNavigationMode = PlayerPanelType.NOPANEL.ToString();
        private ImageScaleMode _scaleMode = ImageScaleMode.FillProportionate;

        // video content does not use its content cache. Only Image content uses the content cache.
        public VideoContent()
            : base(DeploymentBehavior.CopySource)
        {
        }

        //Used to match the file type to the text shown to the user
        public static string GetDisplayText(PlayerPanelType navMode)
        {
            string retText = string.Empty;
            // Each known panel mode maps to one label; any other value, such as an undefined enum
            // cast, throws InvalidOperationException.
            switch (navMode)
            {
                case PlayerPanelType.NOPANEL:
                    retText = "No panel";
                    break;

                case PlayerPanelType.PANELONINTERACTION:
                    retText = "Panel shown upon interaction";
                    break;

                case PlayerPanelType.PANELALWAYSVISIBLE:
                    retText = "Panel always visible";
                    break;

                default:
                    throw new InvalidOperationException("Unexpected value: \"" + navMode + "\".");
            }

            return retText;
        }


        public static string VideoPlayerTypeText(VideoPlayerType type)
        {
            string retText;
            // Maps each of the five known player types to a label; any other value throws
            // ArgumentException, which also makes PreferredPlayer reject it.
            switch (type)
            {
                case VideoPlayerType.Default:
                {
                    retText = "Default";
                }
                break;
                case VideoPlayerType.WindowsMediaPlayer:
                {
                    retText = "Windows Media Player";
                }
                break;
                case VideoPlayerType.QuickTime:
                {
                    retText = "QuickTime";
                }
                break;
		              case VideoPlayerType.Vlc:
                {
                    retText = "VLC Player";
                }
                break;
                case VideoPlayerType.COMServer:
                {
                    retText = "ZalvaTro Media Player";
                }
                break;
                default:
                    throw new ArgumentException("Unexpected video player type: \"" + type + "\".");
            }
            return retText;
        }

        #region public properties
        [XmlIgnore]
        public override TimeSpan DefaultDuration
        {
            get { return TimeSpan.Zero; }
        }

        /// <summary>
        /// Overridden only to add XmlIgnore; reads and writes go straight to the base.
        /// </summary>
        [XmlIgnore]
        public override TimeSpan IdleTimerDuration
        {
            get { return base.IdleTimerDuration;}
            set { base.IdleTimerDuration = value;}
        }

        [ExternalPropertyAttribute("property_loop")]
        public virtual int LoopTimes
        {
            get { return _loopTimes; }
            set
            {
                // Zero is allowed and the default is 1; a negative value throws before the field
                // changes.
                if (value < 0)
                    throw new ArgumentOutOfRangeException("LoopTimes", value,
                                                          "The loops value must be non-negative, not " + value + ".");
                ProcessChange(ref _loopTimes, value, "Loops");
            }
        }
        
        [ExternalPropertyAttribute("property_navigationMode")]
        public virtual PlayerPanelType NavigationMode
        {
            // Enum.Parse throws if the stored string is not a PlayerPanelType name, for example a
            // string written directly through SerializableNavigationMode.
            get { return (PlayerPanelType) Enum.Parse(typeof (PlayerPanelType), SerializableNavigationMode); }
            set { SerializableNavigationMode = value.ToString(); }
        }

        // this is over-ridden only to inform externals with the correct name of the parameter
        // since we've changed the name in this case on the project side.
        [ExternalPropertyAttribute("property_updateInterval")]
        [XmlIgnore]
        public override TimeSpan UpdateInterval
        {
            get
            {
                return base.UpdateInterval;
            }
            set
            {
                base.UpdateInterval = value;
            }
        }


        [XmlIgnore]
        public virtual string SerializableNavigationMode
        {
            get { return _serializableNavigationMode; }
            set { ProcessChange(ref _serializableNavigationMode, value, "NavigationMode", GetDisplayText(NavigationMode)); }
        }

        [ExternalPropertyAttribute("property_videoPlayer")]
        public virtual VideoPlayerType PreferredPlayer
        {
            get { return _preferredPlayer; }
            // VideoPlayerTypeText runs before ProcessChange, so an unknown player type throws and
            // leaves the field unchanged.
            set { ProcessChange(ref _preferredPlayer, value, "Preferred player", VideoPlayerTypeText(value)); }
        }

        [ExternalPropertyAttribute("property_audioMuted")]
        public virtual bool AudioMuted
        {
            get { return _audioMuted; }
            set { ProcessChange(ref _audioMuted, value, "Audio muted");  }
        }
              
        [ExternalPropertyAttribute("property_scaleMode", false, false, "imageScaling")]
        public virtual ImageScaleMode ScaleMode
        {
            get { return _scaleMode; }
            set { ProcessChange(ref _scaleMode, value, "Scale mode"); }
        }


        #endregion

        #region Player methods
        public override bool IsUrlBased()
        {
            return true;
        }
        #endregion

        #region DataModel Overrides
        public override void Assign(object source)
        {
            if (ReferenceEquals(this, source))
                return;

            base.Assign(source);

            VideoContent vContent = (VideoContent) source;
            // The navigation mode goes through the enum property, which reparses the source's
            // string and rewrites it here, so the source's string must be a valid name.
            NavigationMode = vContent.NavigationMode;
            PreferredPlayer = vContent.PreferredPlayer;
            AudioMuted = vContent.AudioMuted;
            ScaleMode = vContent.ScaleMode;
            // The source's loop count could only be set through the same range check or start at
            // 1, so copying it here passes the check.
            LoopTimes = vContent.LoopTimes;
        }
        #endregion
    }
}
