namespace RENRORIX
{
    /// <summary>
    /// Run state of one display's game.
    /// </summary>
    public class DisplayThread
    {
        /// <summary>
        /// Set to make the display's game exit at its next update.
        /// </summary>
        public bool exitRequest;
    }
}
