/*
 * Turns a clicked player-command behavior into a platform action. Process filters by behavior
 * type, and ProcessBehavior matches the command name. A match either raises a named system event,
 * through a service looked up from the injected provider, or ends the process through a utility
 * call. Names that are not handled are only logged. The provider is the only state an instance
 * keeps, and it is set once in the constructor.
 */
using System;

using CommonShared;

using ContentManager.DataModel;
using ZalvaTro.Contracts.Players;

using RENRORIX.Contracts;
using RENRORIX.ScriptEngineLib.Commands;

namespace LocationServices.Behaviors
{
	///<summary>
	/// This class's purpose is to process locationwise platform specific requests
	///</summary>
	public class PlayerCommandExecuter
	{
		#region Constants
		/// <summary>
		/// ProcessBehavior matches only six of these names: stop player, upload status, upload
		/// screenshot, check deployment, reboot and send logs. A command carrying any other name
		/// reaches the default branch and is logged as unsupported.
		/// </summary>
		public const string CommandNameStopPlayer = "STOPPLAYER";
		public const string CommandNameAutoAdjustDisplay = "AUTOCALIBRATEDISPLAY";
		public const string CommandNameSetSoftwareUpdateLocation = "SETSOFTWAREUPDATELOCATION";
		public const string CommandNameStoreData = "STOREDATA";
		public const string CommandNameUploadStatus = "UPLOADSTATUS";
		public const string CommandNameSetStatusUploadInterval = "SETSTATUSUPLOADINTERVAL";
		public const string CommandNameSetHotSpots = "SETHOTSPOTS";
		public const string CommandNameRunScript = "RUNSCRIPT";
		public const string CommandNameUploadScreenshot = "UPLOADSCREENSHOT";
		public const string CommandNameSetDeploymentPollingInterval = "SETDEPLOYMENTPOLLINGINTERVAL";
		public const string CommandNameConfigureLogScreenshot = "CONFIGURELOGSCREENSHOT";
		public const string CommandNameConfigureUploadLogs = "CONFIGUREUPLOADLOGS";
		public const string CommandNameConfigureUploadScreenshot = "CONFIGUREUPLOADSCREENSHOT";
		public const string CommandNameConfigureCommandPolling = "CONFIGURECOMMANDPOLLING";
        public const string CommandNameCheckDeployment = "CHECKDEPLOYMENT";

        public const string CommandNameReboot = "PLAYERCOMMANDREBOOT";
        public const string CommandNameSendLogs = "PLAYERCOMMANDSENDLOGS";
        #endregion

        #region Private Members
        /// <summary>
        /// May be null; TriggerSystemEvent then raises nothing, while the process-ending commands
        /// still run.
        /// </summary>
        readonly IServiceProvider _RENRORIXServiceProvider;
        #endregion

		#region Public Methods
		// Use this constructor if you use the IServicesProvider
		public PlayerCommandExecuter(IServiceProvider renrorixServiceProvider)
		{
            _RENRORIXServiceProvider = renrorixServiceProvider;
		}

		public void Process(InteractiveClickBehavior behavior)
		{
			// Any other behavior type is ignored without logging.
			if (behavior is PlayerCommandBehavior)
			{
				ProcessBehavior((PlayerCommandBehavior)behavior);
			}
		}

		#endregion

		#region Private Methods

		private void ProcessBehavior(PlayerCommandBehavior behavior)
		{
			// A null or empty name returns here, before ToUpper, which would throw on null.
			if (string.IsNullOrEmpty(behavior.CommandClassName) == true)
				return;

			// Upper-casing makes the match case-insensitive against the upper-case constants, e.g.
			// "uploadStatus" becomes "UPLOADSTATUS" and takes the first case.
			switch (behavior.CommandClassName.ToUpper())
			{
				case CommandNameUploadStatus:
					{
						TriggerSystemEvent("StatusUploadEvent");
						break;
					}

				case CommandNameSendLogs:
					{
						TriggerSystemEvent("LogUploadEvent");
						break;
					}

				case CommandNameUploadScreenshot:
					{
						TriggerSystemEvent("ScreenShotUploadEvent");
						break;
					}

                case CommandNameCheckDeployment:
                    {
                        TriggerSystemEvent("ReDeploymentEventTrigger");
                        break;
                    }

                // Reboot passes true and stop passes false to the same KillProcess call; what the
                // flag changes is decided inside that utility.
                case CommandNameReboot:
                    {
                        MiscUtilityFunctions.KillProcess(Logging.Logger, true);
                        break;
                    }

                case CommandNameStopPlayer:
                    {
                        MiscUtilityFunctions.KillProcess(Logging.Logger, false);
                        break;
                    }

                default:
                    {
                        Logging.Logger.Info("The Player Command Behavior, " +
                            behavior.CommandClassName + ", is not supported.");
                        break;
                    }

            }
        }

        private void TriggerSystemEvent(string eventName)
        {
            // The notify service is looked up on every call. If the provider or the service is
            // missing, the event is dropped without any log entry.
            if (_RENRORIXServiceProvider != null)
            {
                var systemEventNotify = _RENRORIXServiceProvider.GetService(typeof(RENRORIX.Contracts.IMCPSystemEventNotify))
                    as RENRORIX.Contracts.IMCPSystemEventNotify;

                if (systemEventNotify != null)
                    systemEventNotify.TriggerEvent(eventName);
            }
        }
        #endregion
    }
}
