using System;


namespace ContentManager.DataModel
{
    /// <summary>
    /// Defines a coalescing event that satisfies criteria for triggering the playback of a
    /// ContentTemplate after the current piece of content has completed playing. All
    /// other events are invoked before content playback concludes.
    /// </summary>
    public class StopTriggerEvent : TriggerEvent
    {
        private StopTriggerInvokeCondition _invokeCondition;

        public StopTriggerEvent()
        {
            
        }

        /// <summary>
        /// A condition that must be satisfied before the content will be
        /// terminated in order to invoke the next trigger. By default, a
        /// terminate trigger is invoked unconditionally by the content's
        /// ClearTerminate method, but additional conditions can be specified,
        /// e.g., the elapsed time has exceeded the ContentDuration.
        /// </summary>
        public virtual StopTriggerInvokeCondition InvokeCondition
        {
            get
            {
                return _invokeCondition;
            }
            
            set
            {
                ProcessChange(ref _invokeCondition, value, "Invoke condition");
            }
        }

        /// <summary>
        /// Hashes only InvokeCondition, which Equals also compares, so equal events hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            return InvokeCondition.GetHashCode();
        }

        public override string ToString()
        {
            return "Stop";
        }

        /// <summary>
        /// Only InvokeCondition is compared; fields set by the base class do not affect equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var other = obj as StopTriggerEvent;
            if (other == null)
            {
                return false;
            }

            return InvokeCondition == other.InvokeCondition;
        }

        #region IVersioned Members

        public override void Assign(Object source)
        {
            if (!ReferenceEquals(this, source))
            {
                base.Assign(source);
                var other = (StopTriggerEvent)source;
                InvokeCondition = other.InvokeCondition;
            }
        }
        #endregion
    }
}
