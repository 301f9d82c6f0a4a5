/*
 * Receives Firebase messages, copies each into an FCMNotification and passes it to the
 * notification service set through SetNotificationService. A message that arrives before a service
 * is set is only logged. TriggerOnClickEvent stores a clicked notification under
 * "LastPushNotification_Message" in the data store, then fires the "OnUserClickedPushNotification"
 * event.
 */
using System;
using Android.Util;
using Firebase.Messaging;
using Android.App;
using Android.OS;
using Contracts.Notifications;
using PushNotificationPluginAndroid;
using RENRORIX.Contracts;
using FCMNotification = Contracts.Notifications.FCMNotification;

using RENRORIX.Contracts.Notifications;
using Android.Runtime;


namespace CloudMessaging
{
	[Service]
	[IntentFilter(new [] { "com.google.firebase.MESSAGING_EVENT" })]
	public class FCMService : FirebaseMessagingService
	{
		public const string TAG = "CloudMessaging";
		static object _ServiceLock = new object();

		// Static and shared by every FCMService instance, and read and written only under
		// _ServiceLock.
		static RENRORIX.Contracts.Notifications.IFWINotificationService _NotificationService = null;

		public FCMService ()
		{
		}

		public static void SetNotificationService(RENRORIX.Contracts.Notifications.IFWINotificationService service)
		{
			lock (_ServiceLock) {
				_NotificationService = service;
			}
		}

		// Returns null only for a null message. A data-only message has no notification part, so
		// Title, Body and the other display fields stay unset.
		private FCMNotification ConvertRemoteMessageToFCMNotification (RemoteMessage message)
		{
			FCMNotification result = null;

			if (message != null) {
				result = new FCMNotification ();
				result.From = message.From;
				result.Data = message.Data;

				RemoteMessage.Notification tmp = message.GetNotification ();
				if (tmp != null) {
					result.Title = tmp.Title;
					result.Body = tmp.Body;
					result.Color = tmp.Color;
					result.Sound = tmp.Sound;
					result.Tag = tmp.Tag;
					result.Icon = tmp.Icon;
				}
			}

			return result;
		}

		public override void OnMessageReceived(RemoteMessage remoteMessage)
		{
			if (remoteMessage != null) {
				try {
					Log.Debug(TAG, "From: " + remoteMessage.From);
					Log.Debug(TAG, "Message: " +
						remoteMessage.GetNotification());

					FCMNotification addMe = ConvertRemoteMessageToFCMNotification (remoteMessage);
					if (addMe != null) {
						lock (_ServiceLock) {
							if (_NotificationService != null) {
								// Called under the lock, so notifications are created one at a
								// time, and a concurrent SetNotificationService waits until this
								// call finishes.
								_NotificationService.CreateNotification (addMe);
							}
						}
					}

				} catch (Exception e) {
					Log.Debug(TAG, "Failed to create notification for last received push notification / message : " + e.Message);
			
				}
			}
		}

		// Only dataStore and remoteMessage are null-checked. globalEventSystem is used directly.
		public static void TriggerOnClickEvent(FCMNotification remoteMessage, RENRORIX.Contracts.IMCPSystemEventNotify globalEventSystem, IDataStore dataStore)
		{
			if (dataStore != null && remoteMessage != null) {

				IMCPSystemEvent renrorixSystemEvent = null;

				globalEventSystem.Subscribe( "OnUserClickedPushNotification", out renrorixSystemEvent);

				//add the payload to the permanent dataStore
				IDSItem dsItem;
				// An existing entry has its payload replaced, so the store keeps only the latest
				// clicked notification.
				if( dataStore.GetItem( "LastPushNotification_Message", out dsItem, false))
				{
					dsItem.Payload = remoteMessage;
				}
				else
				{
					dsItem = new RENRORIX.DSItem( remoteMessage);
					dataStore.AddItem( "LastPushNotification_Message", ref dsItem);
				}
				
				// trigger renrorix event(s) _after_ updating the payload in the dataStore
				if (renrorixSystemEvent != null) {
					renrorixSystemEvent.TriggerEvent();
				}

			}
		}
	}
}
