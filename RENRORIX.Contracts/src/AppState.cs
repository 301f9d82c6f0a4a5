namespace RENRORIX.Contracts
{
    /// <summary>
    /// Life-cycle state of the app's main activity. Several names are used for the same state.
    /// </summary>
    public enum AppState
    {
        NotInitialized,
        Uninitialized = NotInitialized,
        UNINITIALIZE = NotInitialized,

        Started,
        onStart = Started,

        Resumed,
        RESUME = Resumed,
        onResume = Resumed,

        /// The app went to the background.
        Paused,
        PAUSE = Paused,
        onBackground = Paused,

        Stopped,
        STOP = Stopped,
        onStop = Stopped,

        Shutdown,
        Destroyed = Shutdown
    }
}
