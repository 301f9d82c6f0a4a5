namespace ContentManager.DataModel
{
    /// <summary>
    /// This is a specialization of the EventListLabelFrame class.  It will cause the event list to operate circularly such that if move downward goes past the end of the list, it will
    /// circle around to the first item.
    /// </summary>
    [ExternalProperty(110)]
    public class CircleLabelFrame : EventListLabelFrame 
    {
        /// <summary>
        /// This constructs a circle label frame.
        /// </summary>
        public CircleLabelFrame() : base() { }
    }
}
