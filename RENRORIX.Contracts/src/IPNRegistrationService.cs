using System;
using System.Collections.Generic;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// Push-notification registration and topic subscription management.
    /// </summary>
    public interface IPNRegistrationService
    {
        List<String> Subscriptions { get; }
        /// <summary>
        /// Most recent token received when registering with the push service.
        /// </summary>
        string LastRegistrationToken{ get; }
        bool InitializedSuccessfully { get; }
        bool IsRunning { get; }

        void PNStopService();
        void PNRestartService();
        /// <summary>
        /// Adds the given topics to the current subscriptions.
        /// </summary>
        void Subscribe(List<string> toWho);
        void UnSubscribe(List<string> fromWho);
    }
}
