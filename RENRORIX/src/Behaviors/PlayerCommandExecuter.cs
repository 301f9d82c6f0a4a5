/*
 * Runs a player command behavior by matching its command name against upper-case constants. Four
 * of the names raise a named system event through a service looked up from the injected provider.
 * Two end the process through MiscUtilityFunctions.KillProcess. Names outside the switch are
 * logged and ignored.
 */
using System;
using ContentManager.DataModel;
using CommonShared;
using RENRORIX.Contracts;

namespace RENRORIX.Behaviors
{
    public class PlayerCommandExecuter
    {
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

        /// <summary>
        /// May be null; TriggerSystemEvent then does nothing.
        /// </summary>
        private readonly IServiceProvider _RENRORIXServiceProvider;

        public PlayerCommandExecuter(IServiceProvider renrorixServiceProvider)
        {
            _RENRORIXServiceProvider = renrorixServiceProvider;
        }

        /// <summary>
        /// Runs behavior.
        /// </summary>
        /// <param name="behavior">The behavior who's parameters to process.</param>
        public void Process(InteractiveClickBehavior behavior)
        {
            // Other behavior types are ignored without logging.
            if (behavior is PlayerCommandBehavior)
            {
                ProcessBehavior((PlayerCommandBehavior)behavior);
            }
        }

        /// <summary>
        /// Runs the player command of the given behavior.
        /// </summary>
        /// <param name="behavior"></param>
        private void ProcessBehavior(PlayerCommandBehavior behavior)
        {
            // A null or empty command name returns before the switch, so it is not logged as
            // unsupported.
            if (String.IsNullOrEmpty(behavior.CommandClassName))
            {
                return;
            }

            // Upper-casing makes matching case-insensitive against the constants. For example,
            // "uploadStatus" becomes "UPLOADSTATUS" and raises StatusUploadEvent.
            switch (behavior.CommandClassName.ToUpper())
            {
                case CommandNameUploadStatus:
                    TriggerSystemEvent("StatusUploadEvent");
                    break;
                case CommandNameUploadScreenshot:
                    TriggerSystemEvent("ScreenShotUploadEvent");
                    break;
                case CommandNameSendLogs:
                    TriggerSystemEvent("LogUploadEvent");
                    break;
                case CommandNameCheckDeployment:
                    TriggerSystemEvent("ReDeploymentEventTrigger");
                    break;
                case CommandNameReboot:
                    // Reboot and stop both call KillProcess and differ only in the boolean passed:
                    // true here and false for STOPPLAYER.
                    MiscUtilityFunctions.KillProcess(Logging.Logger, true);
                    break;
                case CommandNameStopPlayer:
                    MiscUtilityFunctions.KillProcess(Logging.Logger, false);
                    break;
                default:
                    // The log shows the name as it was given, not the upper-cased form.
                    Logging.Logger.Info("The Player Command Behavior, " + behavior.CommandClassName + ", is not supported.");
                    break;
            }
        }

        /// <summary>
        /// The event is raised only when the provider exists and returns an IMCPSystemEventNotify;
        /// a missing service is skipped silently, with no log.
        /// </summary>
        private void TriggerSystemEvent(string eventName)
        {
            if (_RENRORIXServiceProvider != null)
            {
                var systemEventNotify = _RENRORIXServiceProvider.GetService(typeof(IMCPSystemEventNotify)) as IMCPSystemEventNotify;
                if (systemEventNotify != null)
                {
                    systemEventNotify.TriggerEvent(eventName);
                }
            }
        }
    }
}
