/*
 * Contracts shared across the data model. ICategoryChild and ISubContent declare no members and
 * serve only as type tags. ILevel describes a tree node that can be assigned and cloned, and
 * IAssignable is the copy contract SignApp.Assign implements. IEntityLookupHelper finds single
 * entities by id; IDataLookupHelper extends it with name lookups, listings and session state.
 * IPlayerContext pairs variable and resource lookups with runtime-variable changes and change
 * events.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using RENRORIX.Contracts;

namespace ContentManager.DataModel
{
    public interface IAlternateContentProvider
    {
        string AlternateContentUniqueId { get; set; }

        bool ForwardPlayBehaviors { get; set; }

        void UpdateReferences(IDictionary<Guid, Guid> idMapping);
    }

    /// <summary>
    /// Takes object, so each implementer checks the source type itself; SignApp's cast throws on a
    /// mismatch.
    /// </summary>
    public interface IAssignable
    {
        void Assign(object source);
    }

    public interface IBackground
    {
        string BackgroundPath { get; set; }

        DynamicUrl Background { get; set; }
    }

    /// <summary>
    /// An item that can sit in a category.
    /// </summary>
    public interface ICategoryChild
    {
    }

    public interface IClassBased
    {
        string PlayerClassName { get; set; }
    }

    /// <summary>
    /// The nullable id and the flag are set separately; nothing in this contract keeps them
    /// consistent.
    /// </summary>
    public interface ICompanyItem
    {
        Guid? CompanyId { get; set; }

        bool IsCompanyItem { get; set; }
    }

    public interface IEntityLookupHelper
    {
        AccessControlList FindAcl(Guid id);
        Advertiser FindAdvertiser(Guid id);
        Content FindContent(Guid id);
        Group FindGroup(Guid id);
        FormatTemplateRegion FindRegion(Guid id);
        FormatTemplate FindTemplate(Guid id);
        FormatTemplateCategory FindTemplateCategory(Guid id);
        SignAppCategory FindAppCategory(Guid id);
        SignApp FindApp(Guid id);
        User FindUser(Guid id);
    }

    public interface IDataLookupHelper : IEntityLookupHelper
    {
        IEnumerable<AccessControlList> AccessControlLists { get; }
        IEnumerable<Advertiser> Advertisers { get; }
        Company Company { get; }
        IEnumerable<Group> Groups { get; }
        bool IsAdministrator { get; }
        bool IsSecured { get; }
        User User { get; set; }
        IEnumerable<User> Users { get; }

        /// <summary>
        /// Untyped counterpart of the typed Find methods, returning the common
        /// ExternallyReferencedLevel type.
        /// </summary>
        ExternallyReferencedLevel Find(Guid id);
        AccessControlList FindAclForLevel(ExternallyReferencedLevel level);
        Channel FindChannel(Guid id);
        Channel FindChannelByName(string name);
        Company FindCompany(Guid id);
        Content FindContentByName(string name);
        IList<ILevel> FindContentReferences(Content content);
        /// <summary>
        /// Batch form of the lookup above, keyed by content Guid, so a single call returns the
        /// references of many contents.
        /// </summary>
        IDictionary<Guid, IList<ILevel>> FindContentReferences(IEnumerable<Content> contents);
        IList<Guid> FindContents();
        IList<ContentCategory> FindContentCategoryItems();
        IList<Guid> FindContentCategories();
        IList<Content> FindContentItems();
        IList<Group> FindGroupsForUser(User user);
        Location FindLocation(Guid id);
        Machine FindMachine(Guid id);
        Machine FindMachineByName(string name);
        Playlist FindPlaylist(Guid id);
        ScheduledContent FindScheduledItem(Guid id);
        ICollection<ScheduledContent> FindScheduledOccurrences(Content item);
        IList<Guid> FindSubContents();
        Subject FindSubject(Guid id);
        Subscription FindSubscription(Guid id);
        ICollection<Subscription> FindSubscriptions(Channel channel);
        FormatTemplate FindTemplateByName(string name);
        IList<FormatTemplate> FindTemplateItems();
        IList<FormatTemplateCategory> FindTemplateCategories();
        SignApp FindAppByName(string name);
        IList<SignApp> FindAppItems();
        IList<SignAppCategory> FindAppCategories();
        IList<Guid> FindApps();
        IList<Guid> FindTopCategories();

        DatabaseSettings Settings { get; }
        StorageVersionInfo StorageVersion { get; }
        IEnumerable<FormatTemplateCategory> TemplateCategories { get; }
        IEnumerable<SignAppCategory> AppCategories { get; }
    }

    public interface IDataParser
    {
        DataFormat DataFormat { get; set; }
    }

    /// <summary>
    /// Combines tree navigation with the IAssignable and ICloneable copy contracts and database
    /// identity fields.
    /// </summary>
    public interface ILevel : IAssignable, ICloneable
    {
        bool IsDirty { get; set; }
        bool IsNew { get; set; }
        ILevel Parent { get; set; }
        /// <summary>
        /// Read-only here, unlike Parent; SignApp overrides ParentIdSpecified for its XML output.
        /// </summary>
        Guid ParentId { get; }
        int Index { get; set; }
        string Name { get; set; }
        Guid UniqueId { get; set; }
        long DatabaseId { get; set; }
        int RowVersion { get; set; }

        void ReplaceChildLevel(ILevel child);
        void DeleteChildLevel(ILevel child);
        void AddChildLevel(ILevel child);
        void AddChildLevel(ILevel child, Guid nextSiblingId);

        IList<ILevel> Nodes { get; }

        /// <summary>
        /// The constraint is the BaseLevel class, not ILevel, so only BaseLevel ancestors can be
        /// requested.
        /// </summary>
        T FindFirstAncestor<T>() where T : BaseLevel;
    }

    /// <summary>
    /// Runtime view for a player: variable and resource lookups use the Try pattern, returning
    /// false instead of throwing when nothing is found.
    /// </summary>
    public interface IPlayerContext
    {
        ContentManager.Util.TimeSource TimeSource { get; }

        /// <summary>
        /// Overloads widen the lookup: one also returns the matching system event, and one resolves
        /// within a scheduled item.
        /// </summary>
        bool TryGetVariableValue(string name, out string value);
        bool TryGetVariableValue(string name, out string value, out IMCPSystemEvent varEvent);
        bool TryGetVariableValue(IScheduled sc, string name, out string value);
        bool TryGetRuntimeVariableValue(string name, out string value);
        bool TryGetResourceValue(string name, out string value);

        IEnumerable<ResourceDataSource> Resources { get; }
        IDictionary<string, object> Objects { get; }

        void UpdateResources(IList<Event> resources, int sequenceNumber);

        Channel Channel { get; }
        IDataLookupHelper DataHelper { get; }
        DeploymentAttributes DeploymentAttributes { get; }

        event EventHandler<ResourcesNeededEventArgs> ResourcesNeeded;

        void SetRuntimeVariable(string name, string value);
        /// <summary>
        /// Unlike Set and Unset, Toggle reports a bool result.
        /// </summary>
        bool ToggleRuntimeVariable(string name);
        void UnsetRuntimeVariable(string name);

        event EventHandler<ContentManager.Util.FieldEventArgs<string>> RuntimeVariableChanged;
        event EventHandler ResourcesChanged;

        IFormatProvider FormatProvider { get; set; }

        event EventHandler FormatProviderChanged;
    }

    public interface IScheduled
    {
        BooleanValue EffectiveCondition { get; }

        /// <summary>
        /// includeContext is a flag on the lookup itself, rather than a separate method as on
        /// IPlayerContext.
        /// </summary>
        bool TryGetVariableValue(string name, bool includeContext, out string value);

        ScheduledFormatTemplate FindParentTemplate();

        IEnumerable<Recurrence> Recurrences { get; }
        IEnumerable<Interruption> Interruptions { get; }
        IDictionary<string, string> Variables { get; }
    }

    /// <summary>
    /// Content that is shown only as part of other content.
    /// </summary>
    public interface ISubContent
    {
    }

    public interface IUpdatable
    {
        TimeSpan UpdateInterval { get; set; }
    }

    public interface IZipCode
    {
        string ZipCode { get; set; }

        string ZipCodeVariableName { get; set; }
    }
}
