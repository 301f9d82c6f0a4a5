using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Common.Engine.Transitions;
using Common.Engine;
using Microsoft.Xna.Framework.Graphics;
using CommonShared;
using RENRORIX.Contracts;

namespace RENRORIX
{
	/// <summary>
	/// Helper for all transitions RENRORIX
	/// </summary>
	public class TransitionHelper : ITransitionHelper, IDisposable
	{
		/// <summary>
		/// mah log
		/// </summary>
		protected log4net.ILog _Log;

		/// <summary>
		/// Parent component for this transition helper
		/// </summary>
		public ScreenComponent ParentComponent = null;

		/// <summary>
		/// Whether or not all transitions are done
		/// </summary>
		public bool Done
		{
			get
			{
				return !_ActiveTransitions.Any();
			}
		}

		/// <summary>
		/// last update done status, a holding spot of sorts to make sure
		/// we haven't jumped from false to true just inside update step
		/// since we're breaking up the transition completes
		/// </summary>
		protected bool _LastUpdateDoneStatus = true;

        /// <summary>
        /// A running list of active transitions, removed after complete
        /// </summary>
        Dictionary<string, BaseTransition> _ActiveTransitions = new Dictionary<string, BaseTransition>();

        /// <summary>
        /// delegate for all transitions event handler
        /// </summary>
        public delegate void AllTransitionsCompleteDelegate();

		/// <summary>
		/// Called when all transitions are complete
		/// takes no parameters
		/// </summary>
        public AllTransitionsCompleteDelegate OnAllTransitionsComplete;

        /// <summary>
        /// Called when any transition is complete
        /// </summary>
        BaseTransition.TransitionCompleteDelegate OnTransitionCompletedEvent;

		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="sc">Component parent i.e us</param>
		public TransitionHelper(ScreenComponent sc)
		{
			ParentComponent = sc;
			_Log = CommonShared.MiscUtilityFunctions.GetLogger("DebugLog");
		}

		/// <summary>
		/// Update
		/// </summary>
		/// <param name="gametime">animation timing object</param>
		public void Update(GameTime gametime)
		{
			if ((_ActiveTransitions != null) && (_ActiveTransitions.Any()))
			{
                // Each active transition advances once per frame, in dictionary order. Completed
                // transitions stay in the dictionary until the sweep below, so removal never
                // happens while this loop enumerates it.
                foreach (BaseTransition transition in _ActiveTransitions.Values.ToList())
					transition.Step(gametime);
			}

            // Completion callbacks only raise this flag. Removal is deferred to here so that
            // nothing modifies _ActiveTransitions while it is being enumerated, including when a
            // transition completes inside Step above.
            if (_PendingCompletedTransition)
            {
                _PendingCompletedTransition = false;

                // Done transitions are gathered first and removed in a second pass, because
                // removing from a dictionary while iterating its Values would throw.
                List<BaseTransition> doneTransitions = new List<BaseTransition>();
                foreach (BaseTransition transition in _ActiveTransitions.Values)
                    if (transition.Done)
                        doneTransitions.Add(transition);
                    

				if (doneTransitions.Any())
				{
					foreach (BaseTransition transition in doneTransitions)
                    {
                        transition.Dispose();
                        // Removal uses the transition's own type id, which is the key it was added
                        // under, so each kind has at most one entry.
                        _ActiveTransitions.Remove(transition.GetTransitionTypeID());
                    }
				}
            }
            
			// Check here if we just finished all transitions, so we can notify the screen
			if (!_LastUpdateDoneStatus && Done)
			{
			    OnAllTransitionsComplete?.Invoke();
			}
			// This value is stored after the check so the next frame can detect the busy-to-empty
			// edge.
			_LastUpdateDoneStatus = Done;
		}

        /// <summary>
        /// called when a transition completes
        /// </summary>
        /// <param name="completedTransition">the transition that completed</param>
        private void OnTransitionCompleted(BaseTransition completedTransition)
        {
            // The callback is ignored for transitions that are no longer held here. One example is
            // a transition that was already force-cancelled and removed, so it cannot raise a
            // second notification or mark a stale sweep.
            if ((completedTransition != null) && (_ActiveTransitions != null) && (_ActiveTransitions.Values.Contains(completedTransition)))
            {
                _PendingCompletedTransition = true;
                NotifyExternalTransitionCompletedListeners(completedTransition);
            }
        }

        bool _PendingCompletedTransition = false;

        /// <summary>
        /// Removing the listener before adding it means a listener registered twice is still called
        /// only once per completion.
        /// </summary>
        public void AddExternalTransitionCompletedListener(BaseTransition.TransitionCompleteDelegate listener)
        {
            OnTransitionCompletedEvent -= listener;
            OnTransitionCompletedEvent += listener;
        }

        public void RemoveExternalTransitionCompletedListener(BaseTransition.TransitionCompleteDelegate listener)
        {
            OnTransitionCompletedEvent -= listener;
        }

        /// <summary>
        /// External listeners are called with the transition itself, from inside
        /// OnTransitionCompleted or from a force-cancel.
        /// </summary>
        private void NotifyExternalTransitionCompletedListeners(BaseTransition completedTransition)
        {
            if (OnTransitionCompletedEvent != null)
            {
                if (completedTransition != null)
                    OnTransitionCompletedEvent(completedTransition);
            }
        }

        /// <summary>
        /// forces cancellation of one transition immediately
        /// </summary>
        /// <param name="id">the transition type id to cancel</param>
        /// <param name="forceCompleteTransition">whether or not to call on complete callback or in any way
        /// indicate transition was complete. Default is false</param>>
        public void ForceCancelTransitionImmediate(string id, bool forceCompleteTransition = false)
        {
            // A null, empty or unknown id does nothing. This lets the start methods call it
            // without checking whether a transition of that kind exists.
            if ((!string.IsNullOrEmpty(id)) && (_ActiveTransitions.ContainsKey(id)))
            {
                BaseTransition transition = _ActiveTransitions[id];
                // Removing the entry here, outside any enumeration, frees the key so a new
                // transition of the same kind can be added right away.
                _ActiveTransitions.Remove(id);
                // The transition is stopped before it is disposed. External listeners are told
                // about it here directly, and only when completion is requested, because the entry
                // is already removed and OnTransitionCompleted ignores any callback for it.
                transition.StopTransition(false, forceCompleteTransition);
                if (forceCompleteTransition)
                    NotifyExternalTransitionCompletedListeners(transition);
                transition.Dispose();
            }
        }

		/// <summary>
		/// cancels active transitions
		/// </summary>
		public void CancelTransitions()
		{
			if ((_ActiveTransitions != null) && (_ActiveTransitions.Values != null) && (_ActiveTransitions.Values.Any()))
			{
                // Transitions are only stopped here and are not removed. They leave the dictionary
                // through the normal completion sweep in Update, so nothing is modified during
                // this loop.
                foreach (BaseTransition transition in _ActiveTransitions.Values)
                    transition.StopTransition(true, false);
			}
		}

		/// <summary>
		/// Checks to see if the given type of transition is done
		/// </summary>
		/// <param name="id">the transition type id</param>
		/// <returns>whether or not the given type of transition is done</returns>
		public bool IsTransitionOfTypeDone(string id)
		{
            // An unknown or empty id counts as done, so a caller waiting on a kind that never
            // started will not block.
            bool retVal = true;

            if((!string.IsNullOrEmpty(id)) && (_ActiveTransitions.ContainsKey(id)))
            {
                retVal = _ActiveTransitions[id].Done;
            }

            return retVal;
		}

		/// <summary>
		/// Helper method to transition the parent component to a color, if possible.
		/// </summary>
		/// <param name="gametime">mah gametime</param>>
        /// <param name="color">the color</param>>
        /// <param name="duration">the duration in ms</param>>
		public int FadeTo(GameTime gametime, Color color, uint duration)
		{
			// Each start method returns -1 without a parent component, and 0 once the transition
			// is queued.
			if (ParentComponent == null)
			    return -1;

		    // Any running fade is cancelled first. Only one transition per type id may exist, and
		    // Dictionary.Add would throw on a duplicate key.
		    ForceCancelTransitionImmediate("FADE");

			Fade fadeTransition = new Fade(ParentComponent, OnTransitionCompleted);

			// The fade starts from the component's current color, so a fade that interrupts
			// another continues from wherever the first one left off.
			FadeData data = new FadeData(ParentComponent.ScreenComponentColor, color, gametime, (int)duration, AnimationTypes.NONE);
			fadeTransition.SetTransitionData(data);

			_ActiveTransitions.Add(fadeTransition.GetTransitionTypeID(), fadeTransition);

			return 0;
		}

		/// <summary>
		/// Fades the parent component in
		/// </summary>
		/// <param name="gametime">mah gametime</param>
        /// <param name="fadeval">the final fade value</param>
        /// <param name="duration">duration in milliseconds</param>
		public int FadeIn(GameTime gametime, float fadeval, uint duration)
		{
			if (ParentComponent == null)
			    return -1;

            ForceCancelTransitionImmediate("FADE");

			// Only alpha differs from the current color. The RGB values are kept, so the fade
			// changes opacity alone.
			Color fadeColor = ParentComponent.ScreenComponentColor;

			// The target alpha is clamped into the byte range before the cast. For example, 300f
			// becomes 255 and -5f becomes 0, rather than wrapping around.
			fadeColor.A = (byte)MathHelper.Clamp(fadeval, 0, 255);

			Fade fadeTransition = new Fade(ParentComponent, OnTransitionCompleted);

			FadeData data = new FadeData(ParentComponent.ScreenComponentColor, fadeColor, gametime, (int)duration, AnimationTypes.NONE);
			fadeTransition.SetTransitionData(data);

			_ActiveTransitions.Add(fadeTransition.GetTransitionTypeID(), fadeTransition);

			return 0;
		}

		/// <summary>
		/// Fades the parent component out
		/// </summary>
		/// <param name="gametime">mah gametime</param>
        /// <param name="fadeval">the final fade value</param>
        /// <param name="duration">duration in milliseconds</param>
		public int FadeOut(GameTime gametime, float fadeval, uint duration)
		{
			if (ParentComponent == null)
			    return -1;

            ForceCancelTransitionImmediate("FADE");

            // The body matches FadeIn. The direction of the fade comes only from fadeval compared
            // with the current alpha.
            Color fadeColor = ParentComponent.ScreenComponentColor;
			fadeColor.A = (byte)MathHelper.Clamp(fadeval, 0, 255);

			Fade fadeTransition = new Fade(ParentComponent, OnTransitionCompleted);

			FadeData data = new FadeData(ParentComponent.ScreenComponentColor, fadeColor, gametime, (int)duration, AnimationTypes.NONE);
			fadeTransition.SetTransitionData(data);

			_ActiveTransitions.Add(fadeTransition.GetTransitionTypeID(), fadeTransition);

			return 0;
		}

		/// <summary>
		/// Slides the parent component to a fixed position
		/// </summary>
		/// <param name="gametime">mah gametime</param>
        /// <param name="pos">the ending position</param>
        /// <param name="width">final width</param>
        /// <param name="height">final height</param>
        /// <param name="duration">duration in milliseconds</param>
        /// <param name="useanimation">whether or not to use an animation on this transition</param>
        /// <param name="animationType">the type of animation</param>
		public int SlideWindow(GameTime gametime, Vector2 pos, int width, int height, uint duration, bool useanimation = false, AnimationTypes animationType = AnimationTypes.INTERPOLATE)
		{
			if (ParentComponent == null)
			    return -1;

            ForceCancelTransitionImmediate("TRANSLATE");

			Translate trans = new Translate(ParentComponent, OnTransitionCompleted);

			// Position, width and height all interpolate from the component's current values, so
			// one transition slides and resizes at the same time.
			TranslateData data = new TranslateData(	ParentComponent.Position, 
													pos, 
													ParentComponent.Width, 
													width, 
													ParentComponent.Height, 
													height, 
													gametime, 
													(int)duration,
													useanimation == true ? animationType : AnimationTypes.LINEAR);

			trans.SetTransitionData(data);

			_ActiveTransitions.Add(trans.GetTransitionTypeID(), trans);

			return 0;
		}

		/// <summary>
		/// Wipes the parent component onto the screen from a direction
		/// </summary>
		/// <param name="gametime">mah gametime</param>
        /// <param name="direction">the direction angle</param>
        /// <param name="duration">duration in ms</param>
		public int WipeOn(GameTime gametime, float direction, uint duration)
		{
			if (ParentComponent == null)
			    return -1;

            ForceCancelTransitionImmediate("WIPE");

			Wipe wipe = new Wipe(ParentComponent, OnTransitionCompleted);
			// True marks a wipe onto the screen. WipeOff passes false for a wipe off it.
			WipeData data = new WipeData(direction, true, gametime, (int)duration, AnimationTypes.NONE);

			wipe.SetTransitionData(data);

			_ActiveTransitions.Add(wipe.GetTransitionTypeID(), wipe);

			return 0;
		}

		/// <summary>
		/// Wipes the parent component off the screen to a direction
		/// </summary>
		/// <param name="gametime">mah gametime</param>
        /// <param name="direction">the direction angle</param>
        /// <param name="duration">duration in ms</param>
		public int WipeOff(GameTime gametime, float direction, uint duration)
		{
			if (ParentComponent == null)
			    return -1;

            ForceCancelTransitionImmediate("WIPE");

			Wipe wipe = new Wipe(ParentComponent, OnTransitionCompleted);
			WipeData data = new WipeData(direction, false, gametime, (int)duration, AnimationTypes.NONE);

			wipe.SetTransitionData(data);

			_ActiveTransitions.Add(wipe.GetTransitionTypeID(), wipe);

			return 0;
		}

		/// <summary>
		/// Rotates the parent component
		/// </summary>
		/// <param name="gametime">mah gametime</param>
        /// <param name="rotateaangleamount">amount to rotate by for the whole animation</param>
        /// <param name="duration">duration in ms</param>
        /// <param name="useanimation">whether or not to use an animation on this transition</param>
        /// <param name="animationtype">the type of animation to use</param>
		public int Rotate(GameTime gametime, float rotateaangleamount, uint duration, bool useanimation = false, AnimationTypes animationtype = AnimationTypes.INTERPOLATE)
		{
			if (ParentComponent == null)
			    return -1;

            ForceCancelTransitionImmediate("ROTATE");

			Rotate rotate = new Rotate(ParentComponent, OnTransitionCompleted);
			// The rotation starts from the component's current rotation. The amount is applied
			// over the whole duration, and without animation the easing is LINEAR.
			RotateData data = new RotateData(ParentComponent.Rotation, rotateaangleamount, gametime, (int)duration, useanimation == true ? animationtype : AnimationTypes.LINEAR);

			rotate.SetTransitionData(data);

			_ActiveTransitions.Add(rotate.GetTransitionTypeID(), rotate);
			
			return 0;
		}

		/// <summary>
		/// Adds a user define transition to the active transitions queue
		/// </summary>
		/// <param name="transition">the transition to add</param>
		/// <returns>0 on success, -1 on fail/error</returns>
		public int AddCustomTransition(BaseTransition transition)
		{
			int retVal = -1;

			if (transition != null)
			{
				retVal = 0;
                // The helper's listener is attached before insertion so that completion of the
                // custom transition takes the same deferred-removal path as the built-in kinds.
                transition.AddOnCompleteListener(OnTransitionCompleted);
                // A running transition with the same type id is replaced, which keeps one
                // transition per key and avoids a duplicate-key exception on Add.
                ForceCancelTransitionImmediate(transition.GetTransitionTypeID());
                _ActiveTransitions.Add(transition.GetTransitionTypeID(), transition);
			}

			return retVal;
		}

        /// <summary>
        /// must dispose and cleanup memory ourselves because SAFE HANDLE JUST DOESN'T WORK
        /// </summary>
        public void Dispose()
        {
            if (_ActiveTransitions != null && _ActiveTransitions.Any() && _ActiveTransitions.Values != null)
            {
                foreach (BaseTransition transition in _ActiveTransitions.Values)
                {
                    // Each transition is stopped without completion, so no completion callbacks
                    // fire while the helper is tearing down.
                    transition.StopTransition(false, false);
                    transition.Dispose();
                }
            }

            // Clear runs after the loop, because clearing inside the enumeration would throw.
            _ActiveTransitions.Clear();

            OnAllTransitionsComplete = null;
            OnTransitionCompletedEvent = null;
            
            // Listeners and the parent are dropped so the helper holds no references once
            // disposed, and later start calls return -1.
            ParentComponent = null;
        }
    }
}
