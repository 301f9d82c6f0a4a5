using System;
using RENRORIX.Contracts;

namespace ZalvaTro.Contracts.Players
{
    /// <summary>
    /// Runs an item's play, click and triggered behaviours, given as behaviour XML.
    /// </summary>
    public interface IBehaviorManager : IDisposable
    {
        /// <summary>
        /// The on-screen component whose clicks trigger the click behaviours.
        /// </summary>
        object ComponentForScreen { set; }
        IContentItemNotify NotifyItem { get; }
        IServiceProvider Services { get; }

        void SetPlayBehaviors(string xmlData);
        void SetClickBehaviors(string xmlData);
        void SetTriggeredBehaviors(string xmlData);
        void TriggerAllInteractivity();
    }
}
