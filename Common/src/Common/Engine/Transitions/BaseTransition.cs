using System;
using RENRORIX.Contracts;
using RENRORIX;
using Microsoft.Xna.Framework;

namespace Common.Engine.Transitions
{
    /// <summary>
    /// Subclasses supply InternalStep, which returns true when finished, plus stop and data hooks.
    /// Done and the completion callback are handled here.
    /// </summary>
    public abstract class BaseTransition : IDisposable
    {
            
        public delegate void TransitionCompleteDelegate(BaseTransition completedTransition);

        public bool Done {get; private set;}
        public ScreenComponent TransitioningObject { get; private set;}
        public BaseTransitionData Data {get; protected set;}
        public TransitionCompleteDelegate OnTransitionCompleted {get; private set;}


        public bool ValidTransition {get; private set;}

        /// <summary>
        /// Used to return the unique transition type in string format
        /// </summary>
        public abstract string GetTransitionTypeID();

        /// <summary>
        /// With no data, ValidTransition stays false and Step does nothing until SetTransitionData
        /// gets valid data.
        /// </summary>
        public BaseTransition(ScreenComponent transitioningObject, TransitionCompleteDelegate completeCallback)
        {
            TransitioningObject = transitioningObject;
            OnTransitionCompleted = completeCallback;
        }

        public BaseTransition(ScreenComponent transitioningObject, TransitionCompleteDelegate completeCallback, BaseTransitionData data)
            : this(transitioningObject, completeCallback)
        {
            SetTransitionData(data);
        }

        /// <summary>
        /// Adds a listener that is called when this transition is complete
        /// </summary>
        public void AddOnCompleteListener(TransitionCompleteDelegate listener)
        {
            if(listener != null)
            {
                // Removing first means adding the same listener twice still calls it only once.
                OnTransitionCompleted = (TransitionCompleteDelegate)Delegate.Remove(OnTransitionCompleted, listener);
                OnTransitionCompleted = (TransitionCompleteDelegate)Delegate.Combine(OnTransitionCompleted, listener);
            }
        }

        /// <summary>
        /// Removes the specified complete listener from being called when this transition is complete
        /// </summary>
        public void RemoveOnCompleteListener(TransitionCompleteDelegate listener)
        {
            if (listener != null)
            {
                OnTransitionCompleted = (TransitionCompleteDelegate)Delegate.Remove(OnTransitionCompleted, listener);
            }
        }

        /// <summary>
        /// Sets the transition's data object.
        /// </summary>
        public virtual void SetTransitionData(BaseTransitionData data)
        {

            Data = data;
            // Recomputed on every set, so null or invalid data disables stepping. Done is not
            // reset, so new data never restarts a stopped transition.
            ValidTransition =  (TransitioningObject != null && Data != null && Data.Valid == true);

            if(ValidTransition)
            {
                OnNewValidTransitionDataSet();
            }
        }

        /// <summary>
        /// Should be an update call. Performs the logic for this
        /// transition
        /// </summary>
        /// <param name="elapsedTime">The amount of time that has elapsed since the last call to game update</param>
        public void Step(GameTime elapsedTime)
        {
            // An invalid transition never completes on its own; only StopTransition or Dispose
            // ends it.
            if(!Done)
            {
                if(ValidTransition)
                {
                    if(InternalStep(elapsedTime))
                    {
                        StopTransition(true, true);
                    }
                }
            }
        }

        /// <summary>
        /// Used to stop this transition.
        /// </summary>
        /// <param name="callback">If true then the OnTransitionComplete delegate will be called.</param>
        /// <param name="forceCompleteTransition">If true then the transition will be forcibly completed so everythings matches the targets.</param>
        public void StopTransition(bool callback, bool forceCompleteTransition)
        {
            if(!Done)
            {
                InternalStopTransition(forceCompleteTransition);

                // Done is set before the callback runs, so a callback that calls Step or
                // StopTransition again does nothing, and the callback fires at most once.
                Done = true;

                if(OnTransitionCompleted != null && callback)
                {
                    OnTransitionCompleted(this);
                }
            }
        }

        /// <summary>
        /// Disposes the data
        /// </summary>
        public void Dispose()
        {
            // Ends the transition without calling InternalStopTransition or any listener.
            Done = true;
            OnTransitionCompleted = null;
        }

        protected abstract bool InternalStep(GameTime elapsedTime);

        protected abstract void InternalStopTransition(bool forceCompleteTransition);

        protected abstract void OnNewValidTransitionDataSet();

    }
}
