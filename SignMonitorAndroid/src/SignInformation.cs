/*
 * Builds a SignageStatus snapshot of the player. GetSignStatus creates the status, sets several
 * fixed values, and calls private helpers that fill the other fields from the data store, the
 * system config, the proof-of-play log, today's debug log, the Android audio service and three
 * caller-supplied delegates. The three delegate fields must be assigned before GetSignStatus runs,
 * because the helpers invoke them without a null check. Most helpers also dereference
 * _SystemConfig, and GetLastPlayedContent dereferences _LogPoP, so the constructor's casts to the
 * concrete types need to succeed.
 */
using ContentManager.DataModel;
using CommonShared;
using System;
using Common.Engine;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using RENRORIX;
using RENRORIX.Contracts;
using SignMonitorCommon;

namespace SignMonitor
{
	public class SignInformation
    {
	    private IDataStore _DataStore;
        private log4net.ILog _Log;
        /// <summary>
        /// These delegate types let the owner supply display data; every call here passes player
        /// instance 0.
        /// </summary>
        public delegate void ProcessGetScreenResolution(int playerInstance, out int width, out int height);
        public ProcessGetScreenResolution GetScreenResolutionDelegate;
        public delegate void ProcessGetPlayerBounds(int playerInstance, out int top, out int left, out int width, out int height);
        public ProcessGetPlayerBounds GetPlayerBoundsDelegate;
        private SystemConfig _SystemConfig;
        public delegate void ProcessGetGraphicsDeviceVendorID(int playerInstance, out int vendorId);
        public ProcessGetGraphicsDeviceVendorID GetGraphicsDeviceVendorIdDelegate;
        private LogWriter_ProofOfPlay _LogPoP;

	    public SignInformation(IDataStore dataStore, log4net.ILog logger, ISystemConfig systemConfig,
                                    Common.Engine.ILogWriter_ProofOfPlay logPoP)
        {
            // The 'as' casts give null when the argument is not the concrete type, and later
            // helpers use these fields without checking.
            _LogPoP = logPoP as LogWriter_ProofOfPlay;
            _DataStore = dataStore;
            _Log = logger;
            _SystemConfig = systemConfig as SystemConfig;
		}

        /// <summary>
        /// Returns the state of player as SignageStatus
        /// </summary>
        /// <returns></returns>
        public SignageStatus GetSignStatus()
        {
            SignageStatus signStatus = new SignageStatus();

            if(_SystemConfig != null)
            {
                // Find returns the first cached deployment whose Active flag is true; if none is
                // active, ActiveConfiguration keeps its default.
                var cachedActiveConfiguration = _SystemConfig.CachedDeploymentData.Find(a => a.Active.Equals(true));
                if (cachedActiveConfiguration != null)
                    signStatus.ActiveConfiguration = cachedActiveConfiguration.DeploymentURL.DeploymentName;
            }

            GetLastPlayedContent(signStatus);
            GetActiveConfigurationChangeTime(signStatus);

            #region AutoDisplayPower
            signStatus.AutoDisplayPower = false;
            #endregion

			#region AutoReboot
            signStatus.AutoReboot = false;
			#endregion
            GetContentAgeData(signStatus);
            GetMachineDisplayType(signStatus);
            GetUniqueDeviceId(signStatus);
            GetConfigurationHotSpot(signStatus);
            GetNetworkInfo(signStatus);

            #region IsKeyBoardWedgePresent
            signStatus.IsKeyboardWedgePresent = false;
            #endregion

            GetLastErrorMessage(signStatus);

            #region LogKeyboardWedge
            signStatus.LogKeyboardWedge = false;
            #endregion

            #region LogScreenSnapshot
            signStatus.LogScreenSnapshot = false;
            #endregion

            GetPlayerBounds(signStatus);

            #region PlayerRunning
	        // If the player object creates a sign information package, we can know it is running
            signStatus.PlayerRunning = true;
            #endregion

			GetScreenResolution(signStatus);
            
            #region UseSeparateDesktop
            signStatus.UseSeparateDesktop = false;
            #endregion
            GetVersionNumber(signStatus);

            // Reads the system stream volume; if the activity context or the audio service is
            // unavailable, VolumeLevel keeps its default.
            Android.Media.AudioManager audioManager = Microsoft.Xna.Framework.Game.Activity.ApplicationContext?.GetSystemService(Android.Content.Context.AudioService) as Android.Media.AudioManager;
            if (audioManager != null) {
                signStatus.VolumeLevel =
                    audioManager.GetStreamVolume(Android.Media.Stream.System);
            }

			#region WantSendStatus
            signStatus.WantSendStatus = false;
            #endregion

			#region WantSendLogs
            signStatus.WantSendLogs = false;
            #endregion

            GetTickerSpeed(signStatus);
            GetPlayerPlatform(signStatus);

            signStatus.WhenUpdated = DateTime.Now;
            // StatusUploadInterval is in milliseconds. For example, 60000 gives 600,000,000 ticks. This
            // line requires _SystemConfig to be non-null.
            signStatus.SendStatusIntervalTicks = new TimeSpan(0, 0, 0, 0, _SystemConfig.StatusUploadInterval).Ticks;

            return signStatus;
        }

		/// <summary>
		/// set unique device id
		/// </summary>
        private void GetUniqueDeviceId(SignageStatus signStatus)
        {
            IDSItem dsItem;
            // A payload that is not a byte array becomes null here, which the conversion below
            // turns into an empty HostName.
            if (_DataStore.GetItem("UniqueDeviceID", out dsItem) && dsItem != null)
            {
                byte[] deviceIdBytes = dsItem.Payload as byte [];
                signStatus.HostName = GetUniqueHardwareIdAsString(deviceIdBytes);
            }
		}

	    /// <summary>
	    /// Converts the bytes to lowercase hex with no dashes. If the result has at least 32
	    /// characters and characters 16 to 31 parse as a decimal ulong equal to 0, only the first
	    /// 16 characters are kept. For example, 8 non-zero bytes followed by 8 zero bytes give 32
	    /// characters whose last 16 are all '0', so the id shrinks to 16 characters. A second half
	    /// that contains hex letters fails the parse, so the full string is kept.
	    /// </summary>
	    public string GetUniqueHardwareIdAsString(byte[] deviceIdBytes)
	    {
	        string hardwareId = string.Empty;
	        if (deviceIdBytes != null)
	        {
	            hardwareId = BitConverter.ToString(deviceIdBytes).Replace ("-","").ToLower();
	            ulong temp;
	            if ((hardwareId.Length >= 32) && ulong.TryParse(hardwareId.Substring(16, 16), out temp) && (temp == 0))
	            {
	                hardwareId = hardwareId.Substring(0, 16);
	            }
	        }
	        return hardwareId;
	    }

		/// <summary>
        /// Grabs last content object played
        /// </summary>
		private void GetLastPlayedContent(SignageStatus signStatus)
        {
            LogReader_ProofOfPlay.PlayLogItem lastPlayed = _LogPoP.GetLastPlayedContent();

            // When the proof-of-play log has nothing, LastContentPlayed stays unset.
            if (lastPlayed != null)
            {
                PlayedContent playedContent = new PlayedContent();
                playedContent.When = lastPlayed.When;
                playedContent.Id = (int)lastPlayed.TransactionId;
                playedContent.UniqueId = lastPlayed.ContentId.ToString();
                playedContent.Name = lastPlayed.ContentName;
                signStatus.LastContentPlayed = playedContent;
            }
		}
		
		private void GetTickerSpeed(SignageStatus signStatus)
		{
            IDSItem item;
			if (_DataStore.GetItem("TickerSpeed", out item) && item.Payload is float)
			{
				float value = (float)item.Payload;
				try {
					// Convert.ToInt32 rounds to nearest with ties to even, so 2.5 becomes 2 and
					// 3.5 becomes 4. NaN or values outside the Int32 range throw; the exception is
					// logged and TickerSpeed keeps its default.
					signStatus.TickerSpeed = Convert.ToInt32(value);
				} catch (Exception ex) {
					_Log.Error (ex);
				}
			}
		}

		private void GetLastErrorMessage(SignageStatus signStatus)
		{
			LogReader_Debug sr = new LogReader_Debug(_SystemConfig.FullDebugLogDirectory, _Log);
			try 
			{
				int logNo = 0;
				sr.DoesFileExist (DateTime.Now, 0, out logNo);
				// Opens the file index one below what DoesFileExist reports, clamped at 0. A
				// report of 3 opens file 2, and a report of 0 opens file 0.
				logNo--;
				if (logNo < 0)
					logNo = 0;
				sr.OpenFile (DateTime.Now, logNo);
				bool endOfFile = false;
				DateTime timer = DateTime.UtcNow;
				TimeSpan maxLoadTime = new TimeSpan (0, 0, 30);
				bool timedOut = false;
				// Segments are loaded until LoadSegment reports end of file or 30 seconds pass.
				// The timing uses UtcNow, so local clock changes do not affect the limit.
				while (!endOfFile && !timedOut)
				{
					endOfFile = sr.LoadSegment ();
					if (DateTime.UtcNow - timer > maxLoadTime)
						timedOut = true;
				}
				// Picks the last loaded entry at ERROR level. LoadEntry is called on it before its
				// Message and TimeStamp are copied.
				LogReader_Debug.LogEntry logEntry = sr?.Entries.LastOrDefault (a => a.Level.Equals ("ERROR"));
				if (logEntry != null) {
					sr.LoadEntry (logEntry);
					signStatus.LastErrorMessage = logEntry.Message;
					signStatus.LastErrorTime = logEntry.TimeStamp;
				}

			}
			catch (Exception e)
			{
				_Log.Error("failed to get last error for sign status request", e);
			}
			finally
			{

			    // Runs on both success and failure, so the log file is closed even when reading
			    // throws.
			    sr?.CloseFile();

			}

		}

		private void GetContentAgeData(SignageStatus signStatus)
		{
			int cleanupInterval;
			int linger;
			int maxConcurrentDownloads;
			int thresholdInSeconds;
			// Only the threshold is used. For example, 3600 seconds gives a one-hour TimeSpan,
			// which is 36,000,000,000 ticks.
			_SystemConfig.CachedResourcesData.GetData(out thresholdInSeconds, out cleanupInterval, out linger, out maxConcurrentDownloads);
			TimeSpan contentAgeThreshold = new TimeSpan (0, 0, thresholdInSeconds);
			signStatus.ContentAgeThreshold = contentAgeThreshold;
			signStatus.ContentAgeThresholdTicks = contentAgeThreshold.Ticks;
		}

		private void GetConfigurationHotSpot(SignageStatus signStatus)
		{
            string accessCode = string.Empty;

            int left;
            int top;
            int width;
            int height;

            var bttnLoc = CommonShared.ConfigurationAccess.AccessButtonLocations.BOT_LEFT;
            // The out parameter overwrites the initial bttnLoc value, and the location itself is
            // not copied to the status.
            _SystemConfig.ConfigAccess.GetAccessButtonData(out bttnLoc, out left, out top, out width, out height);
            // Last requires Pins to contain at least one entry. A null PIN appends nothing, so
            // accessCode stays empty.
            accessCode += _SystemConfig?.Pins.Last ()?.PINNumber;

            signStatus.AccessCode = accessCode;

			// Builds one rectangle from the access-button area and pairs it with the access code
			// and a script in a single hot-spot sequence.
			var rectangle = Enumerable.Repeat(new PlayerHotSpotRectangle((double)left,(double)top,(double)width,(double)height), 1);
            signStatus.HotSpots = new PlayerHotSpotSequence[]{
                new PlayerHotSpotSequence()
                {
                    AccessCode = accessCode,
                    Spots = rectangle.ToArray<PlayerHotSpotShape>(),
                    Script = "Player.ShowConfigurationDialog();"
                }
            };

		}

        private void GetNetworkInfo(SignageStatus signStatus)
        {
            signStatus.IpAddress = _SystemConfig?.NetworkBindAddress;
            signStatus.MacAddress = string.Empty;
            if (_SystemConfig?.NetworkMACAddress != null)
            {
                try
                {
                    // BitConverter.ToString produces dash-separated uppercase hex pairs. Any
                    // exception is logged, and MacAddress stays empty.
                    signStatus.MacAddress = BitConverter.ToString(_SystemConfig?.NetworkMACAddress);
                }
                catch (Exception ex)
                {
                    Logging.Logger?.Debug(ex);
                }
            }
        }

		private void GetPlayerBounds(SignageStatus signStatus)
		{
            int playerInstance = 0;
            int playerTop;
            int playerLeft;
            int playerWidth;
            int playerHeight;

            GetPlayerBoundsDelegate(playerInstance, out playerTop, out playerLeft, out playerWidth, out playerHeight);
			// Rectangle takes x, y, width and height, so left goes first here even though the
			// delegate returns top first.
			signStatus.PlayerBounds  = new System.Drawing.Rectangle (playerLeft, playerTop, playerWidth, playerHeight);
		}

	    private void GetScreenResolution(SignageStatus signStatus)
	    {
	        int playerInstance = 0;
	        int height;
	        int width = 0;

	        GetScreenResolutionDelegate(playerInstance, out width, out height);
			signStatus.ScreenSize = new Size (width, height);
		}

		private void GetMachineDisplayType(SignageStatus signStatus)
		{
            int playerInstance = 0;
		    int vendorId = -1;
		    GetGraphicsDeviceVendorIdDelegate(playerInstance, out vendorId);
            
			// A vendor id that is not a defined MachineDisplayType member is stored as the value
			// -1.
			if (Enum.IsDefined (typeof(MachineDisplayType), vendorId))
				signStatus.DisplayType = (MachineDisplayType)vendorId;
			else
				signStatus.DisplayType = (MachineDisplayType)(-1);
		}

		private void GetActiveConfigurationChangeTime(SignageStatus signStatus)
		{
            IDSItem dsItem;
            if (_DataStore.GetItem("ActiveConfigurationChanged", out dsItem) && dsItem != null)
			{
				// Convert.ToDateTime keeps a DateTime payload as it is, parses a string payload
				// with the current culture, and turns a null payload into DateTime.MinValue.
				signStatus.ActiveConfigurationChanged = Convert.ToDateTime (dsItem.Payload);
			}
		}

		private void GetVersionNumber(SignageStatus signStatus)
		{
			var appAssembly = MiscUtilityFunctions.MainAppAssembly;
			// Version is set only when the main assembly exists and has a non-empty name.
			if (!string.IsNullOrEmpty (appAssembly?.GetName ().Name)) {
                signStatus.Version =  appAssembly.GetName().Version.ToString();
			}
		}

		private void GetPlayerPlatform(SignageStatus signStatus)
		{
			// Always reports Linux, regardless of the device.
			signStatus.PlayerPlatform = Enum.GetName (typeof(PlayerPlatform), PlayerPlatform.Linux);
		}

	}
}
