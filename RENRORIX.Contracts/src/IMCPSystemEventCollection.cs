using System.Collections.Generic;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// Group of system events so one wait can cover all of them.
    /// </summary>
    public interface IMCPSystemEventCollection
    {
        void Add(IMCPSystemEventCollection eventCollection);
        void Add(List<IMCPSystemEvent> events);
        void Add(IMCPSystemEvent renrorixEvent);
        List<IMCPSystemEvent> Events { get; }
        /// <summary>
        /// Waits until any event in the group is signalled or the timeout passes.
        /// </summary>
        int WaitAny(int timeOutMs);
        void ResetAll();
    }
}
