/*
 * Carries out player-command click behaviors by mapping the behavior's command name to an action.
 * Four names raise a named system event through the notifier obtained from the service provider,
 * two end the process through a shared utility, and every other name is only logged. The provider
 * is stored at construction and queried again for each event, so a notifier that becomes available
 * later is still found.
 */
using System;
using ContentManager.DataModel;
using CommonShared;
using RENRORIX.Contracts;

namespace AlvoNo.Behaviors
{
    public class PlayerCommandExecuter
    {
        #region Static Constants
        /// <summary>
        /// The values are upper case because ProcessBehavior upper-cases the incoming name before
        /// matching, so any constant added here must be upper case or it can never match.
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

        public PlayerCommandExecuter(IServiceProvider renrorixServiceProvider)
        {
            _RENRORIXServiceProvider = renrorixServiceProvider;
        }

        /// <summary>
        /// May be null; TriggerSystemEvent then does nothing.
        /// </summary>
        private readonly IServiceProvider _RENRORIXServiceProvider;     


        /// <summary>
        /// Behaviors of any other type, and null, are ignored.
        /// </summary>
        public void Process(InteractiveClickBehavior behavior)
        {
            if (behavior is PlayerCommandBehavior)
            {
                this.ProcessBehavior(behavior as PlayerCommandBehavior);
            }
        }

        private void ProcessBehavior(PlayerCommandBehavior behavior)
        {
            // Null or empty names return before ToUpper is called, which would throw on null.
            if (String.IsNullOrEmpty(behavior.CommandClassName))
            {
                return;
            }
            // Matching ignores case because the name is upper-cased first; for example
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
                    // Reboot and StopPlayer both go through KillProcess and differ only in the
                    // boolean passed.
                    CommonShared.MiscUtilityFunctions.KillProcess(Logging.Logger, true);
                    break;
                case CommandNameStopPlayer:
                    CommonShared.MiscUtilityFunctions.KillProcess(Logging.Logger, false);
                    break;
                default:
                    // An unknown name is logged at info level; nothing is thrown and no event is
                    // raised.
                    Logging.Logger.Info("The Player Command Behavior, " + behavior.CommandClassName + ", is not supported.");
                    return;
            }
        }

        /// <summary>
        /// The notifier is resolved from the provider on every call; if the provider is absent or
        /// does not supply IMCPSystemEventNotify, the event is dropped silently.
        /// </summary>
        private void TriggerSystemEvent(string eventName)
        {
            if (null != _RENRORIXServiceProvider)
            {
                var sysEventNotifier = _RENRORIXServiceProvider.GetService(typeof(RENRORIX.Contracts.IMCPSystemEventNotify)) as RENRORIX.Contracts.IMCPSystemEventNotify;
                if (null != sysEventNotifier)
                {
                    sysEventNotifier.TriggerEvent(eventName);
                }
            }
        }
    }
}
