using System;
using System.Collections.Concurrent;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// An item a script creates, alters, transitions and destroys by name.
    /// </summary>
    public interface IContentItem : IDisposable
    {
        string Name { get; set; }
        IVariableContainer Variables { get; set; }

        /// <summary>
        /// The screen a panel item hosts its children on; null for other items.
        /// </summary>
        IRalvaLorcreen ChildScreen { get; }

        bool Done { get; }
        bool DoneTransition { get; }
        bool IsStarteddUp();
        bool IsPanelItem();
        IMCPGameComponent GetComponent();

        ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist);
        ParseAttributeStatus Alter(ConcurrentDictionary<string, IScriptAttribute> attributelist);
        ParseAttributeStatus Transition(ConcurrentDictionary<string, IScriptAttribute> attributelist);
    }
}
