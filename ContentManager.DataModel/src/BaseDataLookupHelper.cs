/*
 * Resolves data-model entities (companies, locations, templates, apps, content, users, groups,
 * machines, channels, playlists and more) by Guid or by name from a WorkingDataSet, through a
 * per-instance IdentityMap. Every id-based lookup follows the same pattern: an empty Guid yields
 * null (FindRegion excepted), the identity map is checked first, and only on a miss is the working
 * data queried, with any hit written back into the map. The general Find(Guid) chains the typed
 * lookups in a fixed order and stops at the first match. Collection helpers either snapshot
 * working-data sequences into lists or build lists of ids from them.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.DataModel.Apps;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Abstract base that owns a working data set and an identity map; subclasses supply the data
    /// through the protected WorkingData setter and can prime the cache with LoadIdentityMap.
    /// </summary>
    public abstract class BaseDataLookupHelper : IDataLookupHelper, IEntityLookupHelper
    {
        /// <summary>
        /// Cache of entities already resolved by id; it is filled lazily by the Find methods and in
        /// bulk by LoadIdentityMap, and it outlives any replacement of the working data.
        /// </summary>
        private IdentityMap _identityMap = new IdentityMap();

        /// <summary>
        /// Backing store for WorkingData; the setter never lets this become null.
        /// </summary>
        private WorkingDataSet _workingData = new WorkingDataSet();

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseDataLookupHelper"/> class.
        /// </summary>
        public BaseDataLookupHelper()
        {
            // Goes through the setter, so the instance created by the field initializer is
            // replaced by a fresh empty set before any lookup can run.
            this.WorkingData = new WorkingDataSet();
        }

        #region Database Contents

        /// <summary>
        /// XmlIgnore keeps this property out of XmlSerializer output; the value lives in the
        /// working data, not in this object.
        /// </summary>
        [XmlIgnore]
        public virtual User User
        {
            get { return this.WorkingData.User; }
            set { this.WorkingData.User = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the current user has administrator rights.
        /// </summary>
        /// <value>
        /// <c>true</c> if there are no users, or the current user is an administrator; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsAdministrator 
        {
            get 
            {
                User u = this.User;
                // Access is granted whenever there are no users at all, and otherwise only for a
                // current user flagged as administrator.
                return this.Users.Count() < 1 || (u != null && u.IsAdministrator); 
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is secured.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is secured; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsSecured
        {
            get { return this.WorkingData.IsSecured; }
        }

        /// <summary>
        /// Gets or sets the company.
        /// </summary>
        /// <value>
        /// The company.
        /// </value>
        public virtual Company Company
        {
            // Unlike the neighbouring collection properties this one has no XmlIgnore, so
            // XmlSerializer includes it; Find and FindCompany match ids against this single
            // company rather than a list.
            get { return this.WorkingData.Company; }
            set { this.WorkingData.Company = value; }
        }

        [XmlIgnore]
        public IEnumerable<Advertiser> Advertisers
        {
            get { return this.WorkingData.Advertisers; }
        }

        [XmlIgnore]
        protected IEnumerable<Content> Contents
        {
            get { return this.WorkingData.Contents; }
        }

        /// <summary>
        /// Finds all of the logical template items.
        /// </summary>
        public virtual IList<FormatTemplate> FindTemplateItems()
        {
            // ToList builds a new list, so callers can add to or remove from the result without
            // changing the working data's template sequence.
            return this.Templates.ToList<FormatTemplate>();
        }

        /// <summary>
        /// Finds the template categories.
        /// </summary>
        public virtual IList<FormatTemplateCategory> FindTemplateCategories()
        {
            return this.TemplateCategories.ToList<FormatTemplateCategory>();
        }

        /// <summary>
        /// Finds the contents.
        /// </summary>
        public virtual IList<Guid> FindContents()
        {
            // Category entries are excluded by runtime type, and only ids are returned; use
            // FindContentItems for the objects themselves.
            return this.Contents.Where((c) => !(c is ContentCategory)).Select((c) => c.UniqueId).ToList();
        }

        /// <summary>
        /// Finds the content categories.
        /// </summary>
        public virtual IList<Guid> FindContentCategories()
        {
            // Same source sequence as FindContents with the opposite type test, so every content
            // id lands in exactly one of these two lists.
            return this.Contents.Where((c) => (c is ContentCategory)).Select((c) => c.UniqueId).ToList();
        }

        /// <summary>
        /// Finds the sub contents.
        /// </summary>
        public virtual IList<Guid> FindSubContents()
        {
            // This type test is independent of the category split above, so an id returned here
            // may also appear in FindContents or FindContentCategories.
            return this.Contents.Where((c) => (c is ISubContent)).Select((c) => c.UniqueId).ToList();
        }

        /// <summary>
        /// Finds the top categories.
        /// </summary>
        public virtual IList<Guid> FindTopCategories()
        {
            // A top category is one whose id is not listed in any other category's Contents; for
            // example, with categories A, B and C where A holds B, the result is A and C.
            IList<Guid> guids = this.FindContentCategories();
            // Copies the ids so removals can happen while the original list is being enumerated.
            IList<Guid> topCategories = new List<Guid>(guids);

            foreach (var each in guids)
            {
                // FindContent goes through the identity map first; an id that no longer resolves
                // to a ContentCategory is skipped and its children are not removed.
                ContentCategory category = this.FindContent(each) as ContentCategory;
                if (null != category)
                {
                    foreach (var descendent in category.Contents.Values)
                    {
                        // List.Remove drops only the first occurrence and returns false for ids
                        // that are not categories, so non-category children have no effect.
                        topCategories.Remove(descendent);
                    }
                }
            }

            return topCategories;
        }

        /// <summary>
        /// Finds the app items.
        /// </summary>
        public virtual IList<SignApp> FindAppItems()
        {
            // Builds the result from ids rather than from Apps directly, so each app is resolved
            // through FindApp and lands in the identity map as a side effect.
            IList<SignApp> appItems = new List<SignApp>();

            foreach (var guid in this.FindApps())
            {
                DataModel.Apps.SignApp app = this.FindApp(guid);
                if (app != null)
                {
                    // Ids that FindApp cannot resolve are left out, so the result may be shorter
                    // than FindApps().
                    appItems.Add(app);
                }
            }

            return appItems;
        }

        /// <summary>
        /// Finds the apps.
        /// </summary>
        public virtual IList<Guid> FindApps()
        {
            // Only top-level apps in the working data are listed; apps nested inside app
            // categories are not included.
            return this.Apps.Select((a) => a.UniqueId).ToList();
        }

        /// <summary>
        /// Finds the app categories.
        /// </summary>
        public virtual IList<SignAppCategory> FindAppCategories()
        {
            return this.AppCategories.ToList<SignAppCategory>();
        }

        /// <summary>
        /// Finds the content items.
        /// </summary>
        public virtual IList<Content> FindContentItems()
        {
            // Returns the objects rather than ids; FindContentReferences scans this list to find
            // containers of a given item.
            return this.Contents.Where((c) => !(c is ContentCategory)).ToList<Content>();
        }


        /// <summary>
        /// Finds the content category items.
        /// </summary>
        public IList<ContentCategory> FindContentCategoryItems()
        {
 	        // Same resolve-and-filter approach as FindAppItems, driven by the category ids from
 	        // FindContentCategories.
 	        IList<ContentCategory> contentCategories = new List<ContentCategory>();

            foreach (var guid in this.FindContentCategories())
            {
                ContentCategory category = this.FindContent(guid) as ContentCategory;
                if (category != null)
                {
                    contentCategories.Add(category);
                }
            }

            return contentCategories;
        }


        #endregion

        #region IWorkingDataLookupHelper Members

        /// <summary>
        /// Protected so subclasses and the name lookups can scan top-level apps; public callers get
        /// ids through FindApps instead.
        /// </summary>
        [XmlIgnore]
        protected IEnumerable<SignApp> Apps
        {
            get { return this.WorkingData.Apps; }
        }

        [XmlIgnore]
        public IEnumerable<SignAppCategory> AppCategories
        {
            get { return this.WorkingData.AppCategories; }
        }

        [XmlIgnore]
        protected IEnumerable<FormatTemplate> Templates
        {
            get { return this.WorkingData.Templates; }
        }

        [XmlIgnore]
        public IEnumerable<FormatTemplateCategory> TemplateCategories
        {
            get { return this.WorkingData.TemplateCategories; }
        }

        [XmlIgnore]
        public IEnumerable<User> Users
        {
            get { return this.WorkingData.Users; }
        }

        [XmlIgnore]
        public IEnumerable<Group> Groups
        {
            get { return this.WorkingData.Groups; }
        }

        [XmlIgnore]
        public IEnumerable<AccessControlList> AccessControlLists
        {
            get { return this.WorkingData.AccessControlLists; }
        }

        /// <summary>
        /// Generic resolver that tries every typed lookup in turn; the order matters because the
        /// first non-null result wins, so an id present in two stores resolves to whichever is
        /// checked earlier.
        /// </summary>
        public virtual ExternallyReferencedLevel Find(Guid id)
        {
            ExternallyReferencedLevel result = null;

            // An empty Guid short-circuits to null without touching the cache or the working data.
            if (Guid.Empty != id)
            {
                // A hit here returns at once, skipping the whole chain below, including the
                // company check.
                result = this._identityMap.RetrieveItem<ExternallyReferencedLevel>(id);

                if (result == null)
                {
                    Company g = this.Company;
                    // The current company is compared before any store is searched, so it resolves
                    // even though it is not part of the working-data collections.
                    result = (null != g && g.UniqueId == id) ? g : null;

                    if (result == null)
                    {
                        // FindCompany repeats the same comparison against Company, so for a
                        // non-company id it also returns null and the chain moves on.
                        result = this.FindCompany(id);
                    }
                    
                    if (result == null)
                    {
                        result = this.FindLocation(id);
                    }

                    if (result == null)
                    {
                        result = this.FindRegion(id);
                    }

                    if (result == null)
                    {
                        result = this.FindTemplate(id);
                    }

                    if (result == null)
                    {
                        result = this.FindApp(id);
                    }

                    if (result == null)
                    {
                        result = this.FindContent(id);
                    }

                    if (result == null)
                    {
                        result = this.FindTemplateCategory(id);
                    }

                    if (result == null)
                    {
                        result = this.FindAppCategory(id);
                    }

                    if (result == null)
                    {
                        result = this.FindGroup(id);
                    }

                    if (result == null)
                    {
                        result = this.FindUser(id);
                    }

                    if (result == null)
                    {
                        result = this.FindAdvertiser(id);
                    }

                    if (result == null)
                    {
                        result = this.FindMachine(id);
                    }

                    if (result == null)
                    {
                        result = this.FindChannel(id);
                    }

                    if (result == null)
                    {
                        result = this.FindPlaylist(id);
                    }

                    if (result == null)
                    {
                        // From here the id's string form is used as a name, so an item whose Name
                        // equals that text (for apps, templates and content, case-insensitively
                        // under the current culture) is found as well.
                        result = FindChannelByName(id.ToString());
                    }

                    if (result == null)
                    {
                        result = this.FindMachineByName(id.ToString());
                    }

                    if (result == null)
                    {
                        result = this.FindTemplateByName(id.ToString());
                    }

                    if (result == null)
                    {
                        result = FindAppByName(id.ToString());
                    }

                    if (result == null)
                    {
                        result = FindContentByName(id.ToString());
                    }

                    Company cc = Company;
                    // Scheduled items are searched only when a company is set; with no company
                    // this step is skipped and the result stays null.
                    if (result == null && cc != null)
                    {
                        result = this.FindScheduledItem(id);
                    }
                    
                    // need this not for look-up performance but to remember the item.
                    if (result != null)
                    {
                        // Only hits are cached; an id that resolves to nothing is searched through
                        // the entire chain again on every call.
                        this._identityMap.UpdateItem(result);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Typed lookup following the shared pattern: empty id gives null, then identity map, then
        /// WorkingData.FindLocation, caching any hit.
        /// </summary>
        public virtual Location FindLocation(Guid id)
        {
            Location result = null;
            if (Guid.Empty != id)
            {
                result = this._identityMap.RetrieveItem<Location>(id);
                if (result == null)
                {
                    result = this.WorkingData.FindLocation(id);
                    if (result != null)
                    {
                        this._identityMap.UpdateItem(result);
                    }
                }
            }
            return result;      
        }

        /// <summary>
        /// Finds the scheduled occurrence.
        /// </summary>
        /// <param name="id">The id.</param>
        public ScheduledContent FindScheduledItem(Guid id)
        {
            // Same cache-then-working-data pattern; Find(Guid) reaches this method only when
            // Company is non-null, but direct callers are not restricted.
            ScheduledContent result = null;

            if (Guid.Empty != id)
            {
                result = this._identityMap.RetrieveItem<ScheduledContent>(id);

                if (result == null)
                {
                    result = this.WorkingData.FindScheduledItem(id);

                    if (result != null)
                    {
                        this._identityMap.UpdateItem(result);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Cached machine lookup by id; FindMachineByName offers the name-based path without
        /// caching.
        /// </summary>
        public Machine FindMachine(Guid id)
        {
            Machine result = null;
            if (Guid.Empty != id)
            {
                result = this._identityMap.RetrieveItem<Machine>(id);
                if (result == null)
                {
                    result = this.WorkingData.FindMachine(id);
                    if (result != null)
                    {
                        this._identityMap.UpdateItem(result);
                    }
                }
            }
            return result;      
        }

        /// <summary>
        /// Cached channel lookup by id, following the same pattern as FindMachine.
        /// </summary>
        public Channel FindChannel(Guid id)
        {
            Channel result = null;
            if (Guid.Empty != id)
            {
                result = this._identityMap.RetrieveItem<Channel>(id);
                if (result == null)
                {
                    result = this.WorkingData.FindChannel(id);
                    if (result != null)
                    {
                        this._identityMap.UpdateItem(result);
                    }
                }
            }
            return result;      
        }

        /// <summary>
        /// Finds the subscription.
        /// </summary>
        /// <param name="id">The id.</param>
        public Subscription FindSubscription(Guid id)
        {
            // Cached subscription lookup; Find(Guid) does not call this, so subscriptions resolve
            // only through this method.
            Subscription result = null;
            if (Guid.Empty != id)
            {
                result = this._identityMap.RetrieveItem<Subscription>(id);
                if (result == null)
                {
                    result = this.WorkingData.FindSubscription(id);
                    if (result != null)
                    {
                        this._identityMap.UpdateItem(result);
                    }
                }
            }
            return result;      
        }

        /// <summary>
        /// Finds the channel by name.
        /// </summary>
        /// <param name="name">The name.</param>
        public Channel FindChannelByName(string name)
        {
            // Delegates straight to the working data with no identity-map check and no caching of
            // the result.
            return this.WorkingData.FindChannelByName(name);
        }

        /// <summary>
        /// Finds the machine by name.
        /// </summary>
        /// <param name="name">The name.</param>
        public Machine FindMachineByName(string name)
        {
            // Like FindChannelByName, the result is not added to the identity map.
            return this.WorkingData.FindMachineByName(name);
        }

        /// <summary>
        /// Finds a playlist from the working data.
        /// </summary>
        /// <param name="id">The id of the playlist to find.</param>
        /// <returns>The playlist or null if none are found.</returns>
        public Playlist FindPlaylist(Guid id)
        {
            // Cached playlist lookup using the same empty-check, retrieve, query and update
            // sequence as the other typed finders.
            Playlist result = null;
            if (Guid.Empty != id)
            {
                result = this._identityMap.RetrieveItem<Playlist>(id);
                if (result == null)
                {
                    result = this.WorkingData.FindPlaylist(id);
                    if (result != null)
                    {
                        this._identityMap.UpdateItem(result);
                    }
                }
            }
            return result;
        }

        public virtual FormatTemplateRegion FindRegion(Guid id)
        {
            // There is no Guid.Empty check here, so an empty id is passed to both the identity map
            // and the working data.
            FormatTemplateRegion result = this._identityMap.RetrieveItem<FormatTemplateRegion>(id);
            if (result == null)
            {
                result = this.WorkingData.FindRegion(id);
                if (result != null)
                {
                    this._identityMap.UpdateItem(result);
                }
            }
            return result;
        }
         
        #endregion

        /// <summary>
        /// Finds the advertiser identified by the id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>The advertiser or null if not found.</returns>
        public Advertiser FindAdvertiser(Guid id)
        {
            // Uses the generic helper, so advertisers share the same empty-id and caching rules as
            // the other typed lookups.
            return this.Find<Advertiser>(id, this.WorkingData.FindAdvertiser);
        }

        /// <summary>
        /// Gets the item identified by the id.
        /// </summary>
        /// <typeparam name="T">The type of the item.</typeparam>
        /// <param name="id">The id of the item being sought.</param>
        /// <param name="findMethod">The find method.</param>
        /// <returns>
        /// The item or null if the item is not found.
        /// </returns>
        private T Find<T>(Guid id, Func<Guid, T> findMethod) where T: ExternallyReferencedLevel
        {
            // default(T) is null here because the constraint limits T to ExternallyReferencedLevel
            // types, so an empty id returns null.
            T result = default(T);

            if (Guid.Empty != id)
            {
                result = this._identityMap.RetrieveItem<T>(id);
                if (result == null)
                {
                    // The delegate is a working-data finder; it runs only on a cache miss, so a
                    // cached item always wins over the current working data.
                    result = findMethod(id);

                    // if found add to identity map.
                    if (result != null)
                    {
                        // Caches the hit under its own id so later calls for any type that
                        // retrieves it skip the working data.
                        this._identityMap.UpdateItem(result);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Matches only the single current company; any other id, including those of other
        /// companies, returns null.
        /// </summary>
        public virtual Company FindCompany(Guid id)
        {
            Company result = null;

            if (Guid.Empty != id)
            {
                Company c = Company;
                if (null != c && id == c.UniqueId)
                {
                    result = c;
                }
            }

            return result;
        }
   
        public virtual Content FindContent(Guid id)
        {
            // Content lookups share the generic cache path; FindContentByGuid scans the sequence
            // instead and never touches the map.
            return this.Find<Content>(id, this.WorkingData.FindContent);
        }

        public virtual FormatTemplate FindTemplate(Guid id)
        {
            // Resolves templates by id through the cache; FindTemplateByName is the uncached,
            // name-based alternative.
            return this.Find<FormatTemplate>(id, this.WorkingData.FindTemplate);
        }  
    
        public virtual FormatTemplateCategory FindTemplateCategory(Guid id)
        {
            return this.Find<FormatTemplateCategory>(id, this.WorkingData.FindTemplateCategory);
        }    

        /// <summary>
        /// Finds the app.
        /// </summary>
        /// <param name="id">The id.</param>
        public SignApp FindApp(Guid id)
        {
            // The fully qualified type name refers to the same SignApp type imported through
            // ContentManager.DataModel.Apps.
            return this.Find<DataModel.Apps.SignApp>(id, this.WorkingData.FindApp);
        }

        public SignAppCategory FindAppCategory(Guid id)
        {
            return this.Find<DataModel.Apps.SignAppCategory>(id, this.WorkingData.FindAppCategory);
        }

        public User FindUser(Guid id)
        {
            return this.Find<User>(id, this.WorkingData.FindUser);
        }

        public Group FindGroup(Guid id)
        {
            return this.Find<Group>(id, this.WorkingData.FindGroup);
        }

        public Subject FindSubject(Guid id)
        {
            // The user finder is passed as a Func<Guid, Subject>, which compiles because it
            // returns a User assignable to Subject; users are tried first, so an id held by both
            // stores resolves to the user.
            Subject result = this.Find<Subject>(id, this.WorkingData.FindUser);
            if (result == null)
            {
                result = this.Find<Subject>(id, this.WorkingData.FindGroup);
            }
            return result;
        }

        /// <summary>
        /// Finds the groups for user.
        /// </summary>
        /// <param name="user">The user.</param>
        public IList<Group> FindGroupsForUser(User user)
        {
            // Scans every group and keeps those whose Contains accepts the user; the result is a
            // new list, empty when no group matches.
            return this.Groups.Where((g) => g.Contains(user)).ToList<Group>();
        }

        public AccessControlList FindAcl( Guid id )
        {
            // Cached ACL lookup by id; FindAclForLevel looks ACLs up by the level they protect
            // instead.
            return this.Find<AccessControlList>(id, this.WorkingData.FindAcl);
        }


        /// <summary>
        /// Finds the acl for level.
        /// </summary>
        /// <param name="level">The level.</param>
        public AccessControlList FindAclForLevel( ExternallyReferencedLevel level)
        {
            // Passes the level straight to the working data without consulting the identity map.
            return this.WorkingData.FindAclForLevel(level);
        }

        public SignApp FindAppByName(string name)
        {
            // Top-level apps are searched first; string.Equals with a comparison type treats two
            // nulls as equal, so a null name matches an app whose Name is null.
            SignApp found = this.Apps.FirstOrDefault((s) => string.Equals(s.Name, name, StringComparison.CurrentCultureIgnoreCase));

            // if this happens, then traverse into the app categories
            if (found == null)
            {
                foreach (SignAppCategory each in this.AppCategories)
                {                 
                    // Categories are searched in enumeration order and the loop stops at the first
                    // category with a match, so duplicate names resolve to the earliest one found.
                    found = each.DescendentApps.FirstOrDefault((s) => string.Equals(s.Name, name, StringComparison.CurrentCultureIgnoreCase));
                    if (found != null)
                    {
                        break;
                    }
                }
            }

            return found;
        }

        public FormatTemplate FindTemplateByName(string name)
        {
            // Same two-stage search as FindAppByName: top-level templates, then each category's
            // DescendentTemplates, first match wins.
            FormatTemplate found = this.Templates.FirstOrDefault((s) => string.Equals(s.Name, name, StringComparison.CurrentCultureIgnoreCase));

            // if this happens, then traverse into the template categories
            if (found == null)
            {
                foreach (FormatTemplateCategory each in this.TemplateCategories)
                {
                    found = each.DescendentTemplates.FirstOrDefault((s) => string.Equals(s.Name, name, StringComparison.CurrentCultureIgnoreCase));
                    if (found != null)
                    {
                        break;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Finds the content by name.
        /// </summary>
        /// <param name="name">The name of the content.</param>
        public Content FindContentByName(string name)
        {
            // Only the flat Contents sequence is scanned, categories included, and the first name
            // match is returned with no descent into category children.
            return this.Contents.FirstOrDefault((s) => string.Equals(s.Name, name, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Finds the content by its unique id.
        /// </summary>
        /// <param name="uniqueId">The unique id of the content.</param>
        public Content FindContentByGuid(Guid uniqueId)
        {
            // object.Equals compares the boxed Guids by value; the result bypasses and does not
            // update the identity map.
            return this.Contents.FirstOrDefault((s) => object.Equals(s.UniqueId, uniqueId));
        }

        public virtual IList<ILevel> FindContentReferences(Content content)
        {
            IList<ILevel> list = new List<ILevel>();

            if (content != null)
            {
                // Reuses the batch overload with a one-element sequence so single and batch
                // lookups share one implementation.
                IDictionary<Guid, IList<ILevel>> references = this.FindContentReferences(Enumerable.Repeat<Content>(content, 1));
                // The batch overload adds an entry only when references were found, so a missing
                // key means an empty result rather than an error.
                if (references.ContainsKey(content.UniqueId))
                {
                    list = references[content.UniqueId];
                }
            }
            return list;
        }

        public virtual IDictionary<Guid, IList<ILevel>> FindContentReferences(IEnumerable<Content> contents)
        {
            // Returned through the IDictionary interface; keys are content ids and values are the
            // levels that refer to them.
            ConcurrentDictionary<Guid, IList<ILevel>> list = new ConcurrentDictionary<Guid, IList<ILevel>>();
            if (contents != null)
            {
                foreach (var each in contents)
                {
                    IList<ILevel> references = new List<ILevel>();
                    // Re-read for each content item, so the company's own reference search runs
                    // once per item.
                    Company c = this.Company;
                    if (c != null)
                    {
                        // The company's reference list for this item becomes the starting list,
                        // and container contents found below are appended to it.
                        references = c.FindContentReferences(each);
                    }

                    // find all content items that have this item.
                    foreach (Content content in this.FindContentItems())
                    {
                        // A content item counts as a container when the target's id appears among
                        // its Contents values, checked against every non-category item on each
                        // pass.
                        if (content != null && content.Contents.Values.Contains(each.UniqueId))
                        {
                            references.Add(content);
                        }
                    }

                    // Items with no references get no entry at all, which
                    // FindContentReferences(Content) relies on.
                    if (references.Count > 0)
                    {
                        list[each.UniqueId] = references;
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Finds the scheduled occurrences.
        /// </summary>
        /// <param name="item">The item.</param>
        public System.Collections.Generic.ICollection<ScheduledContent> FindScheduledOccurrences(Content item)
        {
            // Delegates to the working data without caching; the returned collection comes
            // straight from WorkingDataSet.
            return this.WorkingData.FindScheduledOccurrences(item);
        }

        /// <summary>
        /// Finds the subscriptions.
        /// </summary>
        /// <param name="channel">The channel.</param>
        public System.Collections.Generic.ICollection<Subscription> FindSubscriptions(Channel channel)
        {
            // Delegates to the working data; channel matching and the result's contents are
            // decided there.
            return this.WorkingData.FindSubscriptions(channel);
        }

        /// <summary>
        /// Gets or sets the working data.
        /// </summary>
        /// <value>
        /// The working data.
        /// </value>
        protected WorkingDataSet WorkingData
        {
            get { return this._workingData; }
            // A null assignment is replaced by an empty set, so every property and finder can
            // dereference WorkingData without a null check; the identity map is left as it is.
            set { this._workingData = value == null? new WorkingDataSet() : value; }
        }

        /// <summary>
        /// Gets the entity identity map.
        /// </summary>
        /// <value>
        /// The entity identity map.
        /// </value>
        protected IdentityMap EntityIdentityMap
        {
            // Exposes the same cache the Find methods use, so subclasses can inspect or prime it.
            get { return this._identityMap; }
        }

        /// <summary>
        /// Loads the identity map.
        /// </summary>
        protected void LoadIdentityMap()
        {
            // Hands the current working data to the identity map; call it after assigning
            // WorkingData if lookups should hit the cache from the start.
            this.EntityIdentityMap.Load(this.WorkingData);
        }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <value>
        /// The settings.
        /// </value>
        public DatabaseSettings Settings
        {
            // Reads through to the current working data, so it changes whenever WorkingData is
            // replaced.
            get { return this.WorkingData.Settings; }
        }

        /// <summary>
        /// Gets the storage version.
        /// </summary>
        /// <value>
        /// The storage version.
        /// </value>
        public StorageVersionInfo StorageVersion
        {
            // Reads the backing field directly, which returns the same object as going through
            // WorkingData because the setter keeps the field non-null.
            get { return this._workingData.StorageVersion; }
        }

    }
 }
