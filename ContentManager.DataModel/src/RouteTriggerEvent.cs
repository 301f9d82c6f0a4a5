namespace ContentManager.DataModel
{
    /// <summary>
    /// RouteTriggerEvent class.
    /// </summary>
    public class RouteTriggerEvent : TriggerEvent
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public RouteTriggerEvent() { }

        /// <summary>
        /// Checks for equality.
        /// </summary>
        /// <param name="obj">Object to check.</param>
        /// <returns>True if equal, otherwise false.</returns>
        public override bool Equals(object obj)
        {
            // Carries no state, so any two RouteTriggerEvent instances are equal.
            return (obj == this || (obj is RouteTriggerEvent));
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns>Hashcode.</returns>
        public override int GetHashCode()
        {
            // A constant hash matches the all-instances-equal rule above.
            return "RouteTriggerEvent".GetHashCode();
        }

        /// <summary>
        /// Converts object to string representation.
        /// </summary>
        /// <returns>String representation of object.</returns>
        public override string ToString()
        {
            return "Route";
        }
    }
}
