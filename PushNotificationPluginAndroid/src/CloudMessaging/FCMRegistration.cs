/*
 * Two Android services handle Firebase Cloud Messaging registration and topic subscriptions. When
 * Firebase refreshes the token, MyFirebaseIIDService starts FCMRegistrationService. That
 * IntentService registers itself with the game activity as IPNRegistrationService, then reads the
 * token on its worker thread. Once a non-empty token arrives, it marks itself initialized,
 * resubscribes every remembered topic and enables itself. Subscribe and UnSubscribe normalize
 * topic names, call FirebaseMessaging and keep _Subscriptions in step. A static lock guards the
 * token and the topic list, and IsRunning combines the per-instance _Initialized and _Enabled
 * flags.
 */
using System;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Microsoft.Xna.Framework;
using RENRORIX.Contracts;

using System.Threading;
using Firebase.Iid;
using System.Collections.Generic;
using Firebase.Messaging;

namespace CloudMessaging
{
	[Service]
	[IntentFilter (new [] { "com.google.firebase.INSTANCE_ID_EVENT" })]
	public class MyFirebaseIIDService : FirebaseInstanceIdService
	{
		const string TAG = "CloudMessaging";

		public override void OnTokenRefresh ()
		{
			Log.Debug (TAG, "Token refreshed. Restarting registration service with new information. ");
			Log.Debug (TAG, "Token available: " + !string.IsNullOrEmpty (FirebaseInstanceId.Instance.Token));

			// Restart our registration intent service
			var intent = new Intent (this, typeof (FCMRegistrationService));
			// Each refresh delivers a new intent, so OnHandleIntent reads the new token and
			// subscribes all topics again.
			StartService (intent);
		}
	}

	[Service(Exported=false)]
	public class FCMRegistrationService : IntentService, IPNRegistrationService
	{
		static readonly string TAG = "CloudMessaging";
		static object _Lock = new object ();

		private bool _Initialized = false;
		private bool _WasRegistrationSent = false;
		private bool _Enabled = false;

		/// <summary>
		/// Static, so every instance of the service sees the same last token.
		/// </summary>
		static string _LastToken = string.Empty;

		//constructor for _subscriptions causes a C# null ref exception but we cannot figure out; 
		// so lets get the ball rolling with a constructor
		private List<string> _Subscriptions = new List<string> ();

		public FCMRegistrationService () : base ("FCMRegistrationService")
		{
			// Requires Game.Activity to implement IRenrorixActivity; otherwise the cast yields null and
			// AddService throws.
			EnsureServiceRegistration ();
		}

		#region IPNRegistrationService
		/// <summary>
		/// Stays empty until the first intent is handled. It becomes null when
		/// FirebaseInstanceId.Instance is null.
		/// </summary>
		public string LastRegistrationToken { 
			get {
				lock (_Lock) {
					return _LastToken;
				}
			}
		}

		public List<string> Subscriptions { 
			get {
				lock (_Lock) {
					return _Subscriptions;
				}
			}
		}

		public bool InitializedSuccessfully { 
			get {
				return _Initialized;
			}
		}

		/// <summary>
		/// True only after OnHandleIntent has obtained a non-empty token and resubscribed.
		/// PNStopService and PNRestartService both make it false.
		/// </summary>
		public bool IsRunning {
			get {
				return _Initialized && _Enabled;
			}
		}

		public void PNStopService ()
		{
			// The service is disabled first. The topic list is cleared only when the stop
			// succeeded or the service was never initialized.
			_Enabled = false;
			try {
				var intent = new Intent (this, typeof (FCMRegistrationService));
				if (StopService (intent)) {
					_Initialized = false;
				}

				if (!_Initialized) {
					lock (_Lock) {
						_Subscriptions.Clear ();
					}
				}
			} catch (Exception e) {

			}
		}

		public void PNRestartService ()
		{
			try {
				_Enabled = false;
				// Both flags are reset, and OnHandleIntent sets them again only when it obtains a
				// token.
				_Initialized = false;

				var intent = new Intent (this, typeof (FCMRegistrationService));
				StartService (intent);
			} catch (Exception e) {

			}
		}

		private void EnsureServiceRegistration ()
		{
			var mcpactivity = Microsoft.Xna.Framework.Game.Activity as IRenrorixActivity;
			mcpactivity.AddService (typeof(IPNRegistrationService), this);
		}
		#endregion

		/// <summary>
		/// Runs on the IntentService worker thread, one intent at a time.
		/// </summary>
		protected override void OnHandleIntent (Intent intent)
		{
			try {
				System.Console.WriteLine ("RegistrationIntentService: Calling InstanceID.GetToken");

				EnsureServiceRegistration ();

				if (FCMHelper.IsPlayServiceAvailable ()) {

					lock (_Lock) {
						_LastToken = (FirebaseInstanceId.Instance == null) ? null : FirebaseInstanceId.Instance.Token;

						// A null or empty token leaves every flag unchanged, so IsRunning stays
						// false until a later intent succeeds.
						if (!string.IsNullOrEmpty (_LastToken)) {

							_Initialized = true;

							System.Console.WriteLine ("RegistrationIntentService: FCM Registration Token received");

							SendRegistrationToAppServer (_LastToken);

							if (_Subscriptions == null) {
								_Subscriptions = new List<string> ();
							} else {
								// Subscribe skips topics already in the list, so the remembered
								// topics are cleared first and then subscribed again.
								var remembered = new List<string> (_Subscriptions);
								_Subscriptions.Clear ();
								// Subscribe takes _Lock again on this thread, which is allowed
								// because the lock is reentrant.
								Subscribe (remembered);
							}

							_Enabled = true;
						}
					}
				}

			} catch (Exception e) {
				_Initialized = false;
				Log.Debug (TAG, "Failed to get a registration token. " + e.Message);
				Log.Debug (TAG, "Waiting before reattempting to get token.");
				// Blocks the worker thread for 10 seconds and then queues the same intent again,
				// so retries continue until a call succeeds.
				Thread.Sleep (1000 * 10);

				Application.Context.StartService (intent);
			}
		}

		void SendRegistrationToAppServer (string token)
		{
			if (!_WasRegistrationSent) {
				_WasRegistrationSent = true;
			}
		}

		public void Subscribe (List<string> toWho)
		{
			if (toWho != null && toWho.Count > 0) {
				try {
					lock (_Lock) {

						/// Some device (so far all we have seen is Amazon;  if PlayServices is not installed, calls will fail ! 

						if (_Subscriptions != null && FCMHelper.IsPlayServiceAvailable ()) {
							foreach (string next in toWho) {
								// Topic names are lowercased and stripped of the topics prefix, so
								// "/topics/News" and "topics/news" both become "news".
								string final = next.ToLower ().Replace ("/topics/", string.Empty).Replace ("topics/", string.Empty);
								// Topics already present, compared case-insensitively, are
								// skipped, so a duplicate in toWho is subscribed only once.
								if (!_Subscriptions.Exists (a => a.Equals (final, StringComparison.InvariantCultureIgnoreCase))) {
									FirebaseMessaging.Instance.SubscribeToTopic (final);
									_Subscriptions.Add (final);
								}
							}
						}
					}
				} catch (Exception e) {

				}
			}
		}

		public void UnSubscribe (List<string> fromWho)
		{
			if (fromWho != null && fromWho.Count > 0) {
				try {
					lock (_Lock) {

						/// Some device (so far all we have seen is Amazon;  if PlayServices is not installed, calls will fail ! 
						if (_Subscriptions != null && FCMHelper.IsPlayServiceAvailable ()) {
							foreach (string next in fromWho) {
								string final = next.ToLower ().Replace ("/topics/", string.Empty).Replace ("topics/", string.Empty);
								if (_Subscriptions.Exists (a => a.Equals (final, StringComparison.InvariantCultureIgnoreCase))) {
									FirebaseMessaging.Instance.UnsubscribeFromTopic (final);
									// Removes every case-insensitive match, not just the first.
									_Subscriptions.RemoveAll (a => a.Equals (final, StringComparison.InvariantCultureIgnoreCase));
								}
							}
						}
					}
				} catch (Exception e) {

				}
			}
		}
	}
}
