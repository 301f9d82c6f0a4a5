/*
 * Wraps a video player component as a scripted screen item. Script attributes are parsed one at a
 * time by ParseCustomAttribute, which stores multicast settings as runtime variables, applies
 * player options at once and keeps the filename and action for ProcessSortedAttributes to act on.
 * A filename is expanded into an asset ticket and handed to the player, and it is expanded again
 * whenever its variables change. The media-control members forward to the player and reset its
 * content timing, and status callbacks from the player write proof-of-play start and end records.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.IO;
using RENRORIX.Contracts;
using System.Xml;
using System.Globalization;
using Android.Content;
using CommonShared;
using Common.DataManagement;
using Common.Engine;
using static RENRORIX.GlobalServicesHelper;
using static ContentManager.ContentRenderer;

namespace RENRORIX.ContentItem
{
	public class MovieContentItem : ScreenContentItem, IMediaControlledContent
	{
		/// <summary>
		/// Set when a FILENAME attribute arrives and cleared once ProcessSortedAttributes has
		/// expanded it, so the same filename is not loaded twice.
		/// </summary>
		bool _FilenameSet = false;

		//DEBUG LOGGING
		public bool VIDEO_MESSAGES_VERBOSE = false;

		protected const string _MovieField = "MovieField";
		public VideoComponent _VideoPlayer;
		protected IAssetTicket _AssetTicket = null;
		private string _Action;

		private string _FilenameAttribute = string.Empty;

		public MovieContentItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr)
			: base(gameScreen, parent, notify, mgr)
		{
			// Runs before the player is built, so verbose logging is already decided for any later
			// attribute processing.
			GetDebugVerbosity();

			int numTicks;
			// The tick count the player reports is not used here.
			_VideoPlayer = new VideoComponent(AttachedScreen, mgr, Scaler as PanelScaler, true, out numTicks);
		}

		/// <summary>
		/// Reads a preference string that defaults to "False". If there is no preferences service,
		/// the null string fails to parse and the flag stays false. Any exception is ignored, which
		/// also leaves the flag false.
		/// </summary>
		private void GetDebugVerbosity()
		{
			ISharedPreferences _preferences = GlobalServiceContainer.GetService<ISharedPreferences>();
			try
			{
				bool videoDebugMessagesVerboseParsed;
				if (bool.TryParse(_preferences?.GetString("_VIDEO_MESSAGES_VERBOSE", bool.FalseString), out videoDebugMessagesVerboseParsed))
				{
					this.VIDEO_MESSAGES_VERBOSE = videoDebugMessagesVerboseParsed;
				}
			}
			catch (Exception)
			{
			}
		}

		public override IMCPGameComponent GetComponent() { return _VideoPlayer; }


		public string MulticastIPAddress
		{
			get
			{
				string multicastIPAddressString = string.Empty;
				if (this.Variables.TryGet("MulticastIPAddress", out multicastIPAddressString))
				{
					try
					{
						IPAddress.None.ToString();
						return IPAddress.Parse(multicastIPAddressString).ToString();
					}
					catch (Exception ex)
					{
						this._Log.Error(string.Format("Unable to parse resolved multicast address variable \"{0}\" into an IP address in MovieItem::MulticastIPAddress property getter", multicastIPAddressString), ex);
						return IPAddress.None.ToString();
					}
				}
				else
					return IPAddress.None.ToString();
			}

			set
			{
				IPAddress multicastIPAddress = IPAddress.None;
				if (!IPAddress.TryParse(value, out multicastIPAddress))
				{
					this._Log.Error(string.Format("Unable to parse MulticastIPAddress variable \"{0}\"into an IP address in MovieItem::MulticastIPAddress property setter", value));
					return;
				}

				this.Variables.AddorUpdateRuntimeVariable("MulticastIPAddress", multicastIPAddress.ToString());
			}
		}

		public string MulticastBindAddress
		{
			get
			{
				string multicastBindAddressString = string.Empty;
				if (this.Variables.TryGet("MulticastBindAddress", out multicastBindAddressString))
				{
					IPAddress multicastBindAddress;
					if (IPAddress.TryParse(multicastBindAddressString, out multicastBindAddress))
						return multicastBindAddress.ToString();
					else
						this._Log.Error(string.Format("Unable to parse resolved MulticastBindAddress variable \"{0}\" into an IP address in MovieItem::MulticastBindAddress property getter", multicastBindAddressString));
					return IPAddress.Any.ToString();
				}
				else
					return IPAddress.Any.ToString();

			}
			set
			{
				IPAddress multicastBindAddress = IPAddress.Any;
				if (!IPAddress.TryParse(value, out multicastBindAddress))
				{
					this._Log.Error(string.Format("Unable to parse MulticastBindAddress variable \"{0}\" into an IP address in MovieItem::MulticastBindAddress property setter", value));
					return;
				}

				this.Variables.AddorUpdateRuntimeVariable("MulticastBindAddress", multicastBindAddress.ToString());
			}
		}

		/// <summary>
		/// Port values below 1024 are replaced with 14001 on both read and write. For example, "80"
		/// is stored as "14001" while "5000" is kept. A value outside the ushort range, such as
		/// "70000", is logged and not stored.
		/// </summary>
		public string MulticastPort
		{
			get
			{
				string multicastPortString = string.Empty;
				if (this.Variables.TryGet("MulticastPort", out multicastPortString))
				{
					if (!string.IsNullOrEmpty(multicastPortString))
					{
						ushort multicastPort;
						if (!ushort.TryParse(multicastPortString, out multicastPort))
						{
							this._Log.Error("Unable to parse MulticastPort variable into a 16 bit unsigned number in MovieItem::MulticastPort property getter");
							return string.Empty;
						}
						if (multicastPort < 1024) multicastPort = 14001;
						return multicastPort.ToString();
					}
					this._Log.Error("Unable to parse resolved MulticastPort variable into a 16 bit unsigned number in MovieItem::MulticastPort property getter");
					return string.Empty;
				}
				else
					return string.Empty;
			}
			set
			{
				ushort port;
				if (!ushort.TryParse(value, out port))
				{
					this._Log.Error("Unable to parse MulticastPort variable into a 16 bit unsigned number in MovieItem::MulticastPort property setter");
					return;
				}
				if (port < 1024) port = 14001;
				this.Variables.AddorUpdateRuntimeVariable("MulticastPort", port.ToString());
			}
		}

		/// <summary>
		/// Uses the variable "MulticastTtl". The setter turns 0 into 3 and rejects anything outside
		/// 0..255. The getter returns an empty string when the variable is missing or empty.
		/// </summary>
		public string MulticastTTL
		{
			get
			{
				string ttlString = string.Empty;
				if (this.Variables.TryGet("MulticastTtl", out ttlString))
				{
					if (!string.IsNullOrEmpty(ttlString))
					{
						byte ttl = 3;
						if (!byte.TryParse(ttlString, out ttl))
							this._Log.Error("Unable to parse MulticastPort variable into an 8 bit unsigned number in MovieItem::MulticastTTL property getter");
						return ttl.ToString();
					}
					this._Log.Error("Unable to parse resolved MulticastPort variable into a 16 bit unsigned number in MovieItem::MulticastTTL property getter");
					return string.Empty;
				}
				else
					return string.Empty;
			}
			set
			{
				byte ttl;
				if (!byte.TryParse(value, out ttl))
				{
					this._Log.Error("Unable to parse MulticastPort variable into an 8 bit unsigned number in MovieItem::MulticastTTL property setter");
					return;
				}
				if (ttl < 1) ttl = 3;
				this.Variables.AddorUpdateRuntimeVariable("MulticastTtl", ttl.ToString());
			}
		}

		/// <summary>
		/// Matching ignores case, so "leader" becomes "Leader" and "follower" becomes "Follower".
		/// Any other value, including null or empty, is stored as "None".
		/// </summary>
		public string SyncRole
		{
			get
			{
				string syncRoleString = string.Empty;
				if (this.Variables.TryGet("SyncRole", out syncRoleString))
				{
					if (!string.IsNullOrEmpty(syncRoleString))
					{
						if (string.Equals(syncRoleString, "LEADER", StringComparison.InvariantCultureIgnoreCase))
							syncRoleString = "Leader";
						else if (string.Equals(syncRoleString, "FOLLOWER", StringComparison.InvariantCultureIgnoreCase))
							syncRoleString = "Follower";
						else
							syncRoleString = "None";
					}
					else
						syncRoleString = "None";
				}
				return syncRoleString;
			}
			set
			{
				if (string.Equals(value, "LEADER", StringComparison.InvariantCultureIgnoreCase))
					this.Variables.AddorUpdateRuntimeVariable("SyncRole", "Leader");
				else if (string.Equals(value, "FOLLOWER", StringComparison.InvariantCultureIgnoreCase))
					this.Variables.AddorUpdateRuntimeVariable("SyncRole", "Follower");
				else
					this.Variables.AddorUpdateRuntimeVariable("SyncRole", "None");
			}
		}

		/// <summary>
		/// Attribute names arrive in uppercase and are matched exactly. Most values are either
		/// written straight into the player or stored as runtime variables through the property
		/// setters. ACTION and FILENAME are only recorded here and take effect in
		/// ProcessSortedAttributes.
		/// </summary>
		public override ParseAttributeStatus ParseCustomAttribute(string name, IScriptAttribute attribute)
		{
			var ret = ParseAttributeStatus.NOT_PARSED;

			if (!ValidAttributeValue(this.GetType().ToString(), name, attribute)) return ret;
			switch (name)
			{
				//MUST BE IN UPPERCASE
				case "NETWORKINTERFACE":
					MulticastBindAddress = attribute.Value;
					ret = ParseAttributeStatus.PARSED;
					break;
				case "MULTICASTIPADDRESS":
					MulticastIPAddress = attribute.Value;
					ret = ParseAttributeStatus.PARSED;
					break;
				case "SYNCROLE":
					SyncRole = attribute.Value;
					break;
				case "LOGCONTENTPLAY":
					bool logging = false;
					// A value that is not a valid boolean leaves _LogContentPlay unchanged and the
					// status NOT_PARSED.
					if (!bool.TryParse(attribute.Value, out logging))
						break;

					_LogContentPlay = logging;
					ret = ParseAttributeStatus.PARSED;
					break;
				case "PORT":
					MulticastPort = attribute.Value;
					ret = ParseAttributeStatus.PARSED;
					break;
				case "TTL":
					MulticastTTL = attribute.Value;
					ret = ParseAttributeStatus.PARSED;
					break;
				case "FILENAME":
					_FilenameAttribute = attribute.Value;
					_FilenameSet = true;
					ret = ParseAttributeStatus.PARSED;
					break;
				case "ACTION":
					// Only PLAY, STOP and PAUSE are accepted, in any case. They are stored
					// uppercased so that the switch in ProcessSortedAttributes can compare them
					// exactly.
					switch (attribute.Value.ToUpper())
					{
						case "PLAY":
						case "STOP":
						case "PAUSE":
							_Action = attribute.Value.ToUpper();
							ret = ParseAttributeStatus.PARSED;
							break;
					}
					break;
				case "REPEATCOUNT":
					int repeatCount = 0;
					if (!int.TryParse(attribute.Value, out repeatCount))
						break;

					_VideoPlayer.RepeatCount = repeatCount;
					ret = ParseAttributeStatus.PARSED;
					break;
				case "SCALEMODE":
					ret = ParseAttributeStatus.PARSED;
					_VideoPlayer.ScaleMode = attribute.Value.ToUpper();
					break;
				case "MUTE":
					if (attribute.Value.ToUpper() == "TRUE")
						_VideoPlayer.Mute = true;
					else
						_VideoPlayer.Mute = false;
					break;
				default:
					ret = ParseAttributeStatus.PARSED;
					break;
			}
			return ret;
		}

		/// <summary>
		/// Clearing _Action here means ProcessSortedAttributes only issues a play, stop or pause
		/// for an ACTION parsed after this reset.
		/// </summary>
		protected override void ResetSortedAttributes()
		{
			base.ResetSortedAttributes();

			_Action = string.Empty;
		}

		/// <summary>
		/// Runs after the base processing. It loads a newly set filename first, then applies any
		/// pending action, then applies the playback-metrics variable. Because of this order, a
		/// PLAY in the same attribute set acts on the file just read.
		/// </summary>
		protected override void ProcessSortedAttributes()
		{
			base.ProcessSortedAttributes();

            string displayPlaybackMetrixVariableString = string.Empty;  
            
			if (!string.IsNullOrEmpty(_FilenameAttribute))
			{
				if (_FilenameSet)
				{
					_FilenameSet = false;
					IMCPSystemEventCollection collection;
					// If the filename contains variables, the expansion returns their events.
					// Registering OnFilenameFieldVarCallback with the player's helper under
					// "FilenameField" means the file is expanded and read again whenever those
					// variables change.
					ProcessFileNameAttr(out collection);

					if (collection != null && collection.Events.Any())
						_VideoPlayer.ECHelper.Add("FilenameField", collection, OnFilenameFieldVarCallback);

				}
			}

			if (!string.IsNullOrEmpty(_Action))
			{
				if (_VideoPlayer == null)
				{
					if (VIDEO_MESSAGES_VERBOSE)
						this._Log.Debug("MovieItem: No video component for Action = " + _Action);
				}
				else
				{
					if (VIDEO_MESSAGES_VERBOSE)
						this._Log.Debug("MovieItem: Action = " + _Action);
				}
				switch (_Action)
				{
					case "PLAY":
						_VideoPlayer?.Play();
						break;
					case "STOP":
						_VideoPlayer?.Stop();
						break;
					case "PAUSE":
						_VideoPlayer?.Pause();
						break;
				}
			}
            if (this.Variables.TryGet("_DisplayPlaybackMetrics", out displayPlaybackMetrixVariableString))
            {
                bool displayPlaybackMetrics = false;
                // If the text does not parse, TryParse leaves the flag false, so an invalid value
                // switches metrics display off as well as being logged.
                if (!bool.TryParse(displayPlaybackMetrixVariableString, out displayPlaybackMetrics))
                {
                    this._Log.Error(string.Format("Unable to parse playback metrics variable \"{0}\" into a boolean.", displayPlaybackMetrixVariableString));
                }
                if (_VideoPlayer != null) _VideoPlayer.DisplayPlaybackMetrics = displayPlaybackMetrics;
                
            }
        }

        /// <summary>
        /// The player is nulled after disposal, so the media-control members below become no-ops on
        /// a disposed item.
        /// </summary>
        public override void Dispose()
		{
			_AssetTicket?.Dispose();
			_AssetTicket = null;
			_VideoPlayer?.Dispose();
			_VideoPlayer = null;
			base.Dispose();
		}

		/// <summary>
		/// Expands _FilenameAttribute into an asset ticket. Local and remote files are passed
		/// straight to the player. Any other medium must carry a VideoContent, either as an object
		/// or as XML that deserialises as Content. In that case its dynamic URL is expanded again
		/// as a streamed asset, and the resulting ticket is read. Content of another type leaves
		/// the player untouched.
		/// </summary>
		private void ProcessFileNameAttr(out IMCPSystemEventCollection eventCollection)
		{
			IAssetTicket ticket = null;

			// Enables expansion to content objects before calling ExpandFile, so the ticket can
			// come back with Object or XML storage as well as a file.
			DataHelper.AllowExpandToContent = true;
			DataHelper.ExpandFile(_FilenameAttribute, ref ticket, out eventCollection, true);
			if (ticket != null)
			{
				if (ticket.Storage.Medium == AssetStorageMedium.LocalFile
					|| ticket.Storage.Medium == AssetStorageMedium.RemoteFile)
				{
					_VideoPlayer.Read(ticket);
				}
				else
				{
					try
					{
						ContentManager.DataModel.VideoContent hds = null;
						if (ticket.Storage.Medium == AssetStorageMedium.Object)
						{
							hds = ticket.Storage.ObjectData as ContentManager.DataModel.VideoContent;
						}
						else
						{
							// Got an Xml stream
							using (var sreader = new StringReader(ticket.Storage.Data))
							using (var xreader = new XmlTextReader(sreader))
							{
								// The serializer is built for the Content base type. If the XML
								// holds another kind of content, the cast yields null and nothing
								// is played.
								hds = SerializerBuilder.GetSerializer(typeof(ContentManager.DataModel.Content), "Content").Deserialize(xreader) as ContentManager.DataModel.VideoContent;
							}
						}

						if (hds != null)
						{
							// The update interval is written in milliseconds with invariant
							// culture. For example, 30 seconds becomes "30000" on any device
							// locale.
							var netURL = new RENRORIXDownload.AssetUrl()
							{
								UpdateIntervalString = hds.UpdateInterval.TotalMilliseconds.ToString(CultureInfo.InvariantCulture),
								Retrieval = RetrievalType.Streamed,
							};
							netURL.UpdatedUrl(hds.DynamicUrl.GetResolved(null));
							IAssetTicket movieTicket = null;
							var ecollection = new RENRORIXSystemEventCollection();
							DataHelper.ExpandFile(netURL, ref movieTicket, ecollection);
							if (movieTicket != null)
							{
								_VideoPlayer.Read(movieTicket);
							}
						}
					}
					catch (Exception ex)
					{
						// Failures while deserialising or expanding the stream are logged only at
						// debug level, and the player keeps whatever it had before.
						_Log.Debug(ex);
					}
				}
			}
		}

		/// <summary>
		/// The event collection passed in is not used. The filename is expanded again from the
		/// current variable values, and the new event collection is discarded.
		/// </summary>
		public void OnFilenameFieldVarCallback(IMCPSystemEventCollection collection)
		{
			IMCPSystemEventCollection eventCollection;
			ProcessFileNameAttr(out eventCollection);
		}

		/// <summary>
		/// Only status from the video component counts. EXPANDED writes a start record and STOPPED,
		/// COMPLETED or ABORTED write an end record, both only when content-play logging is on. The
		/// start record uses the parent and grandparent names, so the item must be nested two
		/// levels deep.
		/// </summary>
		public override void StatusUpdateFunction(GameComponent gc)
		{
			if (gc is VideoComponent)
			{
				switch (gc.StatusCode)
				{
					case ContentManager.ContentRenderer.EXPANDED:
						if (LogContentPlay)
							_ProofOfPlayLog.WriteItemStartLog(Name, _FriendlyName, ParentItem.Name, ParentItem.ParentItem.Name);
						break;
					case MEDIA_STOPPED:
					case MEDIA_COMPLETED:
					case MEDIA_ABORTED:
						if (LogContentPlay)
							_ProofOfPlayLog.WriteItemEndLog(Name);
						break;
				}
			}
		}

		/// <summary>
		/// Each control call forwards to the player and then resets its content timing. With no
		/// player the call does nothing.
		/// </summary>
		public void SeekBy(TimeSpan timeCode)
		{
			if (_VideoPlayer != null)
				_VideoPlayer.SeekBy(timeCode);

			_VideoPlayer?.ResetContentTiming();
		}

		public void SeekTo(TimeSpan timeCode)
		{
			if (_VideoPlayer != null)
				_VideoPlayer.SeekTo(timeCode);

			_VideoPlayer?.ResetContentTiming();
		}

		public void Play()
		{
			if (_VideoPlayer != null)
				_VideoPlayer.Play();

			_VideoPlayer?.ResetContentTiming();
		}

		public void Stop()
		{
			if (_VideoPlayer != null)
				_VideoPlayer.Stop();

			_VideoPlayer?.ResetContentTiming();
		}

		public void Pause()
		{
			if (_VideoPlayer != null)
				_VideoPlayer.Pause();

			_VideoPlayer?.ResetContentTiming();
		}

		public void TogglePlay()
		{
			if (_VideoPlayer != null)
				_VideoPlayer.TogglePlay();

			_VideoPlayer?.ResetContentTiming();
		}

		public void ToggleMute()
		{
			if (_VideoPlayer != null)
				_VideoPlayer.ToggleMute();

			_VideoPlayer?.ResetContentTiming();
		}

		/// <summary>
		/// Unlike the other controls, balance changes do not reset content timing.
		/// </summary>
		public void SetBalance(float val)
		{
			if (_VideoPlayer != null)
				_VideoPlayer.SetBalance(val);
		}

		public bool Mute
		{
			get { return _VideoPlayer == null ? false : _VideoPlayer.Mute; }
			set
			{
				if (_VideoPlayer != null)
					_VideoPlayer.Mute = value;

				_VideoPlayer?.ResetContentTiming();
			}
		}

		public uint Volume
		{
			// Without a player, Volume reads as 100 and Mute reads as false.
			get { return _VideoPlayer == null ? 100 : _VideoPlayer.Volume; }
			set
			{
				if (_VideoPlayer != null)
					_VideoPlayer.Volume = value;

				_VideoPlayer?.ResetContentTiming();
			}
		}

    }
}
