/*
 * Abstract game component that exposes delegates for play, triggered and touch-gesture behaviors,
 * which the owning item attaches. The play behavior fires at most once until PlayTriggersUpdated
 * clears the flag. Dispose detaches all handlers before the base disposal.
 */
using RENRORIX;
using RENRORIX.Contracts;
using log4net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace PushNotificationPluginAndroid
{
	public abstract class PNBaseComponent : RENRORIX.GameComponent
	{
		public PlayBehaviorDelegate OnPlayBehavior;
		public TriggeredBehaviorDelegate OnTriggeredBehavior;
		
		public TouchGestureDelegate OnTouchGesture;

		public delegate void PlayBehaviorDelegate();
		public delegate void TriggeredBehaviorDelegate(string eventName, string invokecondition);
		public delegate void TouchGestureDelegate(GestureSample gesture, ref bool handled);

		private GestureSample[] _GestureSamples;

		public PNBaseComponent( IGameScreen parentScreen, IMCPContentMgr contentManager) : base( parentScreen, contentManager)
		{
		}

		protected virtual bool ProcessTouchGesture( GestureSample gesture)
		{
			// Returns false when no handler is attached or the handler leaves handled false.
			bool handled = false;
			// Skipped when no OnTouchGesture handler is attached, leaving the gesture unhandled.
			if(this.OnTouchGesture != null)
				this.OnTouchGesture(gesture, ref handled);
			return handled;
		}

		private bool _RanPlayBehavior = false;
		
		public void TriggerPlayBehavior()
		{
			// With no handler attached, the flag stays false, so a handler attached later still
			// runs once.
			if(this.OnPlayBehavior != null && _RanPlayBehavior == false)
			{
				_RanPlayBehavior = true;
				this.OnPlayBehavior();
			}
		}
		
		/// <summary>
		/// Unlike the play behavior, this fires on every call.
		/// </summary>
		public void TriggerNewBehavior(string eventName, string invokecondition)
		{
			if(this.OnTriggeredBehavior != null)
			{
				this.OnTriggeredBehavior(eventName, invokecondition);
			}
		}

		public void PlayTriggersUpdated()
		{
			_RanPlayBehavior = false;
		}
		
		public override void Dispose ()
		{
			// Handlers are cleared first so that nothing calls them during or after the base
			// disposal.
			OnPlayBehavior = null;
			OnTriggeredBehavior = null;
			OnTouchGesture = null;
			
			base.Dispose();
		}
	}
}
