/*
 * Turns push notification clicks into player script variables and manages the device's topic
 * subscriptions. The constructor subscribes to an engine system event for notification clicks.
 * Update polls that event without blocking, loads the last stored notification from the local data
 * store and copies its sender, title, body and data entries into prefixed variables, optionally
 * firing interactivity. InitializePushNotifications must run before any variable can be written,
 * because it supplies the behavior manager that carries every script command. It also starts or
 * stops the registration service and restores, subscribes and persists the topic list for each
 * deployment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using CommonShared;
using ContentManager.DataModel;
using ZalvaTro.Contracts.Players;
using RENRORIX;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using PushNotificationPluginAndroid.Behaviors;

namespace PushNotificationPluginAndroid
{
    public class PNComponent : PNBaseComponent
    {
        #region Constants
        /// <summary>
        /// Prefix put in front of every notification variable name, so "title" becomes
        /// "_LASTPUSHNOTIFICATION_TITLE".
        /// </summary>
        public const string LAST_PUSH_NOTIFICATION_VARIABLE_PREFIX = "_LASTPUSHNOTIFICATION_";
        #endregion

        #region Private Declars
        /// <summary>
        /// Used to register this specific device for the Push Notification services.
        /// </summary>
        private IPNRegistrationService _PNRegistrationService;
        /// <summary>
        /// Handle whose Event is signalled when the user clicks a notification. It stays null if
        /// the engine has no system event notifier, and Update then skips click handling entirely.
        /// </summary>
        private IMCPSystemEvent _OnNewMessageClicked;
        /// <summary>
        /// Set by InitializePushNotifications. It is null before that call, and also when the given
        /// manager is not a BehaviorManager; every variable write and script command silently does
        /// nothing while it is null.
        /// </summary>
        private BehaviorManager _BehaviorManager;
        private bool _SubscriptionsChangesPersistent;
        private bool _TriggerInteractivityOnTouch;
        #endregion

        #region C'tor
        public PNComponent(IGameScreen parentScreen, IMCPContentMgr contentManager)
            : base(parentScreen, contentManager)
        {
            // Register to RENRORIXEngine Event
            if(_Engine.RENRORIXSystemEventNotify != null)
            {
                // The click subscription is made before base.Initialize runs.
                _Engine.RENRORIXSystemEventNotify.Subscribe("OnUserClickedPushNotification", out this._OnNewMessageClicked);
            }

            this._Initialized = true;
            base.Initialize(null);
        }
        #endregion

        public override void Update(GameTime gameTime)
        {
            // Did the user click a push notification lately?
            if (_OnNewMessageClicked != null && _OnNewMessageClicked.Event != null && _OnNewMessageClicked.Event.WaitOne(0))
            {
                // Stays null when no item is stored, the payload is of another type, or the lookup
                // throws. ConfigureLastReceivedMessageVariables then clears the sender, title and
                // body variables instead of filling them.
                Contracts.Notifications.FCMNotification message = null;

                try
                {
                    IDSItem item;
                    if (this._Engine.LocalDataStore.GetItem("LastPushNotification_Message",out item, false) && item.Payload != null)
                    {
                        message = item.Payload as Contracts.Notifications.FCMNotification;
                    }
                }
                catch (Exception) { }

                // Cleared after reading, so the next Update sees no signal until another click
                // sets it again.
                _OnNewMessageClicked.Event.Reset();
                ConfigureLastReceivedMessageVariables(message);

                if(this._TriggerInteractivityOnTouch)
                {
                    _BehaviorManager.TriggerAllInteractivity();
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Gives the deployment name of the first active cached deployment. It gives an empty
        /// string when the service is missing, is not a SystemConfig, or has no active entry; in
        /// that last case Find yields null and the resulting exception is swallowed.
        /// </summary>
        private string GetCurrentDeploymentName()    
        {
            string result = string.Empty;
            try
            {
                var systemConfig = _Engine.RENRORIXGlobalServiceProvider.GetService(typeof(ISystemConfig)) as SystemConfig;
                if(systemConfig != null)
                {
                    result = systemConfig.CachedDeploymentData.Find(a => a.Active).DeploymentURL.DeploymentName;
                }
            }
            catch (Exception){}

            return result;
        }

        #region Push Notifications
        /// <summary>
        /// With enabled false the service is only stopped. In both cases the fixed notification
        /// variables are cleared at the end, provided the registration service was found.
        /// </summary>
        public void InitializePushNotifications(IBehaviorManager manager, bool enabled, List<string> initialSubscriptionList, bool subscriptionsPersistent, bool triggerInteractivityOnTouch)
        {
            this._BehaviorManager = manager as BehaviorManager;
            this._SubscriptionsChangesPersistent = subscriptionsPersistent;
            this._TriggerInteractivityOnTouch = triggerInteractivityOnTouch;

            // The service is looked up once and then reused on later calls.
            if (_PNRegistrationService == null)
            {
                this._PNRegistrationService = _Engine.RENRORIXGlobalServiceProvider.GetService(typeof(IPNRegistrationService)) as IPNRegistrationService;
            }
            
            if(_PNRegistrationService != null)
            {
                if (enabled)
                {
                    if (!_PNRegistrationService.IsRunning)
                    {
                        _PNRegistrationService.PNRestartService();
                    }

                    // For deployment "Lobby" the key is "Lobby_SUBSCRIPTIONS"; with an empty
                    // deployment name it is just "_SUBSCRIPTIONS".
                    string subscriptionsPersistentKey = GetCurrentDeploymentName() + "_SUBSCRIPTIONS";
                    string keyInEngineMem = string.Empty;
                    string previousSubscriptionsFromMem = string.Empty;
                    List<string> previousSubscriptions = new List<string>();

                    if (_SubscriptionsChangesPersistent)
                    {
                        if(_BehaviorManager != null && _BehaviorManager.TextResolver != null && _BehaviorManager.TextResolver.MarkupParser != null)
                        {
                            previousSubscriptionsFromMem = _BehaviorManager.TextResolver.MarkupParser.Value("{" + subscriptionsPersistentKey + "}", _BehaviorManager.TextResolver, false);
                            // A result equal to the bare key name is treated as "no stored value",
                            // so the initial list is used instead.
                            if (previousSubscriptionsFromMem.Equals(subscriptionsPersistentKey))
                            {
                                previousSubscriptionsFromMem = string.Empty;
                            }
                        }
                        
                        if(!string.IsNullOrEmpty(previousSubscriptionsFromMem))
                        {
                            // Restore subscriptions from Persistent mem storage
                            previousSubscriptions = SubscriptionsHelper.GetSubscriptionsFromString(previousSubscriptionsFromMem);
                        }
                        else
                        {
                            // Set subscriptions from initialSubscriptionList if found persistent storage was empty
                            previousSubscriptions = initialSubscriptionList;
                       }
                    }
                    else
                    {
                        previousSubscriptions = initialSubscriptionList;
                    }

                    // A null or empty list leads to no Subscribe call; existing subscriptions are
                    // left as they are.
                    if(previousSubscriptions != null && previousSubscriptions.Count > 0)
                    {
                        _PNRegistrationService.Subscribe(previousSubscriptions);
                    }

                    if(_SubscriptionsChangesPersistent)
                    {
                        // The effective list is written back, including the initial list on a
                        // first run, so the next start restores it from persistent storage.
                        string subscriptionsToBeStored = SubscriptionsHelper.GetSubscriptionStringFromList(previousSubscriptions);
                        // Store subscriptions in persistent memory
                        ExecuteLocalCommand(string.Format("Player.SetPersistentVariable({0},\"{1}\")", subscriptionsPersistentKey, subscriptionsToBeStored));
                    }
                }
                else
                {
                    _PNRegistrationService.PNStopService();
                }

                this.ResetNotificationData();
            }
        }

        /// <summary>
        /// Data entries are applied after the fixed fields under the same prefix and upper-casing.
        /// A data key "title" therefore overwrites the title variable. Variables created from data
        /// keys of earlier messages are not cleared here.
        /// </summary>
        private void ConfigureLastReceivedMessageVariables(Contracts.Notifications.FCMNotification remoteMessage)
        {
            if (remoteMessage != null)
            {
                SetLastPushNotificationVar("sender", remoteMessage.From);
                SetLastPushNotificationVar("title", remoteMessage.Title);
                SetLastPushNotificationVar("body", remoteMessage.Body);

                IDictionary<string, string> data = remoteMessage.Data;
                if (data != null)
                {
                    foreach (string varName in data.Keys)
                    {
                        SetLastPushNotificationVar(varName, data[varName]);
                    }
                }
            }
            else
            {
                this.ResetNotificationData();
            }
        }

        /// <summary>
        /// Clears only the three fixed variables. Variables created from message data keys keep
        /// their last values.
        /// </summary>
        private void ResetNotificationData()
        {
            SetLastPushNotificationVar("SENDER", string.Empty);
            SetLastPushNotificationVar("TITLE", string.Empty);
            SetLastPushNotificationVar("BODY", string.Empty);
        }        

        /// <summary>
        /// Names that already start with the prefix are used unchanged, with no upper-casing. All
        /// other names get the prefix and are then upper-cased as a whole, so "body" becomes
        /// "_LASTPUSHNOTIFICATION_BODY". Both name and value go through QuoteArg before they are
        /// built into the script.
        /// </summary>
        private void SetLastPushNotificationVar(string varName, string varVal)
        {
            if (!string.IsNullOrEmpty(varName) && _BehaviorManager != null)
            {
                if (!varName.StartsWith(LAST_PUSH_NOTIFICATION_VARIABLE_PREFIX))
                {
                    varName = LAST_PUSH_NOTIFICATION_VARIABLE_PREFIX + varName;
                    varName = varName.ToUpper();
                }

                this.ExecuteLocalCommand(string.Format("Player.SetVariable({0},{1})", Signage.ScriptStatement.QuoteArg(varName), Signage.ScriptStatement.QuoteArg(varVal)));
            }
        }

        /// <summary>
        /// Wraps the command in a new ExecuteScriptBehavior for each call and hands it to the
        /// behavior manager. The returned value is false in every case, because the behavior's
        /// outcome is never read.
        /// </summary>
        private bool ExecuteLocalCommand(string command)
        {
            bool result = false;
            var executeScriptBehavior = new ExecuteScriptBehavior();
            executeScriptBehavior.Script = command;

            this._BehaviorManager?.RunBehavior(executeScriptBehavior);

            return result;
        }
        #endregion

        public override void SignalTicketOfItemReset()
        {
            // Only the Parser sets tickets.  This function is only a ContentItemNotify function.
        }
    }
}
