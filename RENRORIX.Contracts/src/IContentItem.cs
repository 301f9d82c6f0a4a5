using System;
using System.Collections.Concurrent;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// An item created by a script (text, image, panel, region...). The script engine initializes,
    /// alters and transitions it with the attributes of the script statements.
    /// </summary>
    public interface IContentItem : IDisposable
    {
        string Name { get; }
        string FriendlyName { get; }
        string FormatGuid { get; }
        IContentItem ParentItem { get; }
        IVariableContainer Variables { get; set; }
        IMCPGameEngine RENRORIXGameEngineInterface { get; }
        IMCPGameComponent Scaler { get; }
        IGameScreen ChildScreen { get; }
        ZalvaTro.Contracts.Players.IScriptHandler ScriptHandler { get; }

        bool Done { get; }
        bool DoneTransition { get; }

        IMCPGameComponent GetComponent();
        bool IsPanelItem();
        bool IsStarteddUp();

        void AddChildItem(IContentItem child);
        void RemoveChildItem(IContentItem child);

        ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist);
        ParseAttributeStatus Alter(ConcurrentDictionary<string, IScriptAttribute> attributelist);
        ParseAttributeStatus Transition(ConcurrentDictionary<string, IScriptAttribute> attributelist);

        bool SetArgument(string name, string value);
        bool HighlightRows(string[] args);
    }

    /// <summary>
    /// What a content item reports to the script region that holds it.
    /// </summary>
    public interface IContentItemNotify
    {
        void NotifyCommand(IScriptEngineCommand cmd);
        void ContentItemNameAdded(IContentItem item);
        void ContentItemNameRemoved(IContentItem item);
        void DestroyContentItem(string name);
        void TriggerEvents(ConcurrentBag<IScriptEventData> eventCollection);
        string[] GetMajorErrors();
        /// <summary>
        /// Whether a content item is playing under the notifier's control.
        /// </summary>
        bool HasActiveContentItem();
    }

    /// <summary>
    /// How a registered content item type is kept by the depot.
    /// </summary>
    public enum ContentItemConstructorType
    {
        GRAPHICAL,
        OTHER,
        Persistent,
        Fleeting,
        IContentCategoryParent,
        IUIComponentParent,
        WithScreenParent
    }

    /// <summary>
    /// Registry of content item types by script tag; creates the item a script statement names.
    /// </summary>
    public interface IContentItemDepot
    {
        void RegisterContentItem(string scriptTag, Type contentItemType, ContentItemConstructorType constructor);
        IContentItem CreateContentItem(string scriptTag, IGameScreen gameScreen, IContentItemNotify notify, IContentItem parentPanel, IMCPContentMgr contentMgr);
    }
}
