namespace RENRORIX.Contracts
{
    /// The main purpose of this interface is so that code under test ensure that the dispose method of the  IMCPWatchdog 
    /// is never called.
    public interface IMCPWatchdog
    {
        /// <summary>
        /// Enable and disable are a pair; the interface is not IDisposable, so tests can exercise
        /// it without disposal.
        /// </summary>
        void EnableWatchdog();
        void DisableWatchdog();
    }
}
