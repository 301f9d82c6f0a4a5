using System;
using Common.Engine;
using ZalvaTro.Wayfinding;
using AlvoNo.Behaviors;
using RENRORIX;
using RENRORIX.Contracts;
using ContentManager.DataModel;
using System.Linq;
using Microsoft.Xna.Framework;

namespace AlvoNo.WayFinding.Areas
{
	/// <summary>
	/// Per-area GPS trigger state: tracks whether the user is in the polygon and fires enter, dwell
	/// and exit scripts at most once per visit, subject to a max trigger count and a sleep between
	/// enter triggers.
	/// </summary>
	public class PolygonData
    {
		//we need to validate the GPSDwellTime whenever anyone sets it, but make something simple with quick look up.
		//i.e. you could set it through the MarkupEntryField or through C&C.  Those are the only 2 way's I believe to set this.
		//So it would be possible to get GPS triggers if we led it set too low.  Also, GPS triggers take a long time to initialize due to refresh rate,
		//so this should probably not be any lower than 500ms.  I might even go higher.
		public const int MIN_GPSDWELLTIMEMS = 1000;

		//-1 means unlimited
		public const int DEFAULT_MAX_TRIGGER_COUNT = -1;
		public const int DEFAULT_GPS_TRIGGER_SLEEP_MS = 0;

		/// <summary>
		/// Starts at the minimum, so a polygon with no dwell attribute waits 1000 ms before the
		/// dwell script.
		/// </summary>
		private int _GpsDwellTimeMS = MIN_GPSDWELLTIMEMS;
		private int _GpsMaxTriggerCount = DEFAULT_MAX_TRIGGER_COUNT;
		private bool _GpsEnabled = true;


		private BehaviorManager _BehaviorManager;
		private RENRORIXGameEngine _Engine;

		//keep track of when the user entered this polygon so we can know when thier dwell time has elapsed
		private bool _UserInArea;
		/// <summary>
		/// Both a game-time and a wall-clock stamp are kept because the dwell check picks one
		/// depending on whether the app is in the foreground.
		/// </summary>
		private DateTime _UserEnteredAreaTimeDT;
		private TimeSpan _UserEnteredAreaTimeTS;
		//keep track of if we triggered the UserEntered script already since the user entered state may have changed before we could trigger when the current dwell has elapsed
		//i.e. we might have a sleep between triggering GPS events
		private bool _TriggeredUserEnteredScript;

		//keep track of the time of the last user entered area trigger... we need this for trigger sleeping
		//note:  The value we use (TS or DT) is based on if the game is active or not
		//		 That way if the user is off doing something else during the sleep time
		//		 We don't have any strange quirks with new frames of reference.
		private TimeSpan _LastUserEnteredAreaTriggerTimeTS;
		private DateTime _LastUserEnteredAreaTriggerTimeDT;
		//remember that we were in the user entered state, but we are not able to trigger due to trigger sleeping.
		private bool _PendingEnterTriggerDueToTriggerSleep;

		private bool _TriggeredAtLeastOnce;

		/// <summary>
		/// Set by the GpsEnabled setter and consumed on the next UpdateUserDwellCheck, so
		/// enable/disable scripts run from the update loop rather than from the setter.
		/// </summary>
		private bool _GpsEnabledStatusChangePending;

		//we have to keep track of if the threshold has already elapsed because this is what determines 
		//if the user needs to leave the area before ANYTHING triggers it.
		private bool _DwellTimeElapsedOnce;


		//need the original polygon to figure out the bounding box

		public Polygon OriginalPolygon {get; private set; }

		//these will usually come from a behavior file
		public string OnGpsEnterScript {get; set; }
		public string OnGpsExitScript { get; set; }
		public string OnGpsDwellScript { get; set; }


		public int GpsDwellTimeMS {
			get { return _GpsDwellTimeMS; } 
			// Values below the minimum are clamped, e.g. 200 becomes 1000.
			set { 
				//check the value for validity
				if(value < MIN_GPSDWELLTIMEMS)
				{
					value = MIN_GPSDWELLTIMEMS;
				}

				//is it different?
				if(_GpsDwellTimeMS != value)
				{
					_GpsDwellTimeMS = value;
				}
			}
		}


		public int GpsMaxTriggerCount
		{
			get { return _GpsMaxTriggerCount; }
			// Anything below -1 is clamped to -1 (unlimited); a change re-evaluates
			// ReachedMaxTriggerCount against the current count.
			set
			{
				//check the value for validity
				if (value < DEFAULT_MAX_TRIGGER_COUNT)
				{
					value = DEFAULT_MAX_TRIGGER_COUNT; //-1
				}

				//did it change
				if (value != _GpsMaxTriggerCount)
				{
					_GpsMaxTriggerCount = value;
					HandleGpsTriggerCountChanged();
				}
			}
		}

		/// <summary>
		/// Not validated; a zero or negative value means every enter trigger passes the sleep
		/// check.
		/// </summary>
		public int GpsTriggerSleepMS {get; set; }

		public bool GpsEnabled
		{
			get { return _GpsEnabled; }
			set
			{
				//did it change
				if (_GpsEnabled != value)
				{
					bool wasChanged = true;
					_GpsEnabled = value;
					// A change back and forth before the next update leaves the pending flag set,
					// so the handler runs once with the latest value.
					_GpsEnabledStatusChangePending |= wasChanged;
				}
			}
		}

		

		public bool ReachedMaxTriggerCount {get; private set; }

		public int GpsCurrentTriggerCount {get; private set; }


		public RectangleF BoundingBoxAsRectangle {get; private set; }	//so we can do Rectangle.Intersects() functions



		private PolygonData ()
		{
		}


		/// <summary>
		/// The bounding box is copied as floats once here; later changes to the polygon's box are
		/// not reflected.
		/// </summary>
		public PolygonData (Polygon originalPolygon, RENRORIXGameEngine engine, BehaviorManager behaviorManager)
		{
			//set member variables
			this.OriginalPolygon = originalPolygon;

			//calculate bounding box
			this.BoundingBoxAsRectangle = new RectangleF((float)this.OriginalPolygon.BoundingBox.Left, (float)this.OriginalPolygon.BoundingBox.Top, (float)this.OriginalPolygon.BoundingBox.Width, (float)this.OriginalPolygon.BoundingBox.Height);


			_Engine = engine;
			_BehaviorManager = behaviorManager;
		}


		public void ResetTriggerCount()
		{
			if (this.GpsCurrentTriggerCount != 0)
			{
				this.GpsCurrentTriggerCount = 0;
				HandleGpsTriggerCountChanged();
			}
		}

		public void IncrementTriggerCount()
		{
			this.GpsCurrentTriggerCount++;
			HandleGpsTriggerCountChanged();
		}

		private void HandleGpsTriggerCountChanged()
		{
			// With max 3, the flag turns true after the third enter trigger and blocks further
			// ones until ResetTriggerCount.
			if (GpsMaxTriggerCount != DEFAULT_MAX_TRIGGER_COUNT && this.GpsCurrentTriggerCount >= this.GpsMaxTriggerCount)
			{
				ReachedMaxTriggerCount = true;
			}
			else
			{
				ReachedMaxTriggerCount = false;
			}
		}



		/// <summary>
		/// Call every frame: processes pending enable/disable changes, retries an enter trigger
		/// held back by the sleep, then fires the dwell script once the dwell time has elapsed.
		/// </summary>
		public void UpdateUserDwellCheck()
		{
			HandleGpsStatusChanged();

			//not likely, but people *could* change the script, and we want to watch for that and specifically check the change where we don't have to check this every frame
			//we need _UserInArea true because there's no sense in doing anything for a polygon the user isn't even in
			//we need _TriggeredUserEnteredScript true because we need to have already trigger OnGpsEnterScript so we can see if we are in the dwell state
			//we need _DwellTimeElapsedOnce false because there's no sense in checking to see if we are in the dwell state if we already have been to it
			if (_UserInArea && GpsEnabled && _Engine != null)
			{
				//add the ability to handle trigger sleeps
				if (!_TriggeredUserEnteredScript && _PendingEnterTriggerDueToTriggerSleep)
				{
					TryTriggerUserEnterScript();
				}

				// Dwell only fires after the enter script has fired and only once per visit.
				if (_TriggeredUserEnteredScript && !_DwellTimeElapsedOnce && DidDwellTimeElapse())
				{
					UserDwellInArea();
				}
			}
		}

		/// <summary>
		/// Repeated calls while already inside are ignored, so the entry time is not restarted by
		/// every GPS fix.
		/// </summary>
		public void UserEnteredArea()
		{
			if (!_UserInArea)
			{
				//get the time when the user entered this area
				//in our update check later we will check if we are in dwell state, at which point we can trigger ther user dwell in area script
				_DwellTimeElapsedOnce = false;
				// Throws if no engine was supplied, since _Engine is not null-checked here.
				_UserEnteredAreaTimeTS = _Engine.CurrentGameTime.TotalGameTime;
				_UserEnteredAreaTimeDT = DateTime.UtcNow;
				_UserInArea = true;

				//fire the non-dwell Onenter script
				TryTriggerUserEnterScript();
			}
		}

		/// <summary>
		/// The exit script runs before _UserInArea is cleared because TryTriggerUserExitedArea
		/// requires the user to still be marked inside.
		/// </summary>
		public void UserExitedArea()
		{
			TryTriggerUserExitedArea();
			_UserInArea = false;
		}




		private void HandleGpsStatusChanged()
		{
			if (_GpsEnabledStatusChangePending)
			{
				_GpsEnabledStatusChangePending = false;
				if (GpsEnabled)
				{
					TryTriggerUserEnterScript();
				}
				else
				{
					//treat this exactly as if you walked away from the polygon and perform the OnGpsExit script
					TryTriggerUserExitedArea();
				}
			}
		}




		/// <summary>
		/// Fires the enter script if the user is inside, it has not fired this visit and the max
		/// count is not reached; if only the sleep blocks it, it is marked pending for the update
		/// loop to retry.
		/// </summary>
		private void TryTriggerUserEnterScript()
		{
			//reset this flag
			_PendingEnterTriggerDueToTriggerSleep = false;

			if (_UserInArea && GpsEnabled && !_TriggeredUserEnteredScript && !ReachedMaxTriggerCount)
			{
				// The first trigger ever skips the sleep check because no previous trigger time
				// exists yet.
				if (!_TriggeredAtLeastOnce || DidTriggerSleepTimeElapse())
				{
					_TriggeredAtLeastOnce = true;

					//increment the counter before we trigger the entered script because it might
					//cause the user to teleport out of this polygon, in turn we need to check ReachedMax and
					//set _TriggeredUserEnteredScript only if up to date information
					IncrementTriggerCount();

					_TriggeredUserEnteredScript = true;
					// Both time stamps are recorded so the sleep check can use either clock.
					_LastUserEnteredAreaTriggerTimeTS = _Engine.CurrentGameTime.TotalGameTime;
					_LastUserEnteredAreaTriggerTimeDT = DateTime.UtcNow;
					TriggerScript(this.OnGpsEnterScript);
				}
				else
				{
					//keep this flag true
					_PendingEnterTriggerDueToTriggerSleep = true;
				}
			}
		}



		private void UserDwellInArea()
		{
			if (_TriggeredUserEnteredScript && !_DwellTimeElapsedOnce)
			{
				_DwellTimeElapsedOnce = true;

				TriggerScript(this.OnGpsDwellScript);
			}
		}



		/// <summary>
		/// Exit script only runs if enter actually fired this visit; the flags are reset either way
		/// so the next entry starts fresh.
		/// </summary>
		private void TryTriggerUserExitedArea()
		{
			//we need this check or it might run this multiple times, also the teleport and player inputs statements are very unliketly but
			//they can cause a user to exit the area, depending on where they teleported to
			//do the check so we don't keep running the exit script over and over again if the user is not in the area
			if (_TriggeredUserEnteredScript && _UserInArea)
			{
				TriggerScript(this.OnGpsExitScript);
			}

			//reset this flag
			_TriggeredUserEnteredScript = false;
			_PendingEnterTriggerDueToTriggerSleep = false;

			_DwellTimeElapsedOnce = false;
		}


		private void TriggerScript(string script)
		{
			//make sure nothing is null and scripts are not empty
			if (_BehaviorManager != null && !string.IsNullOrEmpty(script))
			{
				//make a behavior.  kinda gross since the ExecuteScriptBehavior is inside of BehaviorManager, but it gets the
				//job done quickly
				ExecuteScriptBehavior behavior = new ExecuteScriptBehavior { Script = script };

				//execute it
				if (_BehaviorManager != null) _BehaviorManager.RunBehavior(behavior);
			}
		}


		/// <summary>
		/// Sleep is measured from the last enter trigger; e.g. with sleep 5000 ms and a trigger
		/// 3000 ms ago, this returns false.
		/// </summary>
		private bool DidTriggerSleepTimeElapse()
		{
			double timeSinceLastTrigger;
			//using typecheck with null check for speed
			if (Microsoft.Xna.Framework.Game.Activity != null && (Microsoft.Xna.Framework.Game.Activity as IRenrorixActivity).IsAppInForeground)
			{
				timeSinceLastTrigger = (_Engine.CurrentGameTime.TotalGameTime - _LastUserEnteredAreaTriggerTimeTS).TotalMilliseconds;
			}
			else
			{
				//the game engine time in is stopped when the app goes into the background, use date time instead
				timeSinceLastTrigger = (DateTime.UtcNow - _LastUserEnteredAreaTriggerTimeDT).TotalMilliseconds;
			}

			return timeSinceLastTrigger > this.GpsTriggerSleepMS;
		}



		private bool DidDwellTimeElapse()
		{
			double dwellTime;
			//using typecheck with null check for speed
			if (Microsoft.Xna.Framework.Game.Activity != null && (Microsoft.Xna.Framework.Game.Activity as IRenrorixActivity).IsAppInForeground)
			{
				dwellTime = (_Engine.CurrentGameTime.TotalGameTime - _UserEnteredAreaTimeTS).TotalMilliseconds;
			}
			else
			{
				//the game engine time in is stopped when the app goes into the background, use date time instead
				dwellTime = (DateTime.UtcNow - _UserEnteredAreaTimeDT).TotalMilliseconds;
			}

			// Strictly greater: with dwell 1000 ms, exactly 1000 ms elapsed does not yet count.
			return dwellTime > this.GpsDwellTimeMS;
		}


	}
}
