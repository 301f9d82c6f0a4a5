using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Represents all of the data that the content manager works with.
    /// </summary>
    public class WorkingDataSet : IEntityLookupHelper
    {
        public Company Company { get; set; }

        public IEnumerable<ExternallyReferencedLevel> DeletedItems
        {
            get { return _deletedItems; }
        }

        public IEnumerable<AccessControlList> AccessControlLists
        {
            get { return _aclRepository.Items; }
        }

        public IEnumerable<Advertiser> Advertisers
        {
            get { return _advertiserRepository.Items; }
        }

        public ScheduledContentReferences ContentReferences
        {
            get { return _scheduledContentReferences; }
        }

        public IEnumerable<Content> Contents
        {
            get { return _contentRepository.Items; }
        }

        public DatabaseSettings Settings
        {
            get { return _databaseSettings; }
            // A null value is replaced by a default instance, so Settings never returns null.
            set { _databaseSettings = value ?? new DatabaseSettings { UniqueId = DatabaseSettings.GlobalUniqueId }; }
        }

        public IEnumerable<Group> Groups
        {
            get { return _groupRepository.Items; }
        }

        /// <summary>
        /// A data set counts as secured when it has any user, or any group backed by Active
        /// Directory.
        /// </summary>
        public bool IsSecured
        {
            get
            {
                bool secured = Users.Count() > 0;
                if (!secured)
                {
                    foreach (Group grp in Groups)
                    {
                        if (grp.IsActiveDirectoryObject)
                        {
                            secured = true;
                            break;
                        }
                    }
                }
                return secured;
            }
        }

        /// <summary>
        ///  MovedChannels contains a list of channels that have been moved from one location to another.
        ///  Key (Guid) is the Original Id of the channel
        ///  Value (Guid) is the New Id of the channel
        ///  This is used during a Revert to restored item to the original Ids
        /// </summary>
        public IDictionary<Guid, Guid> MovedChannels
        {
            get { return _movedChannels; }
        }

        /// <summary>
        /// Move an app from it's current category and assign it to a new category. 
        /// If argument 'targetCategory' is null, then 'app' is moved to the root level.
        /// </summary>
        /// <param name="app">The app to be moved.</param>
        /// <param name="targetCategory">The category to which the app is being moved to.</param>
        /// <returns>The working copy of the app. This is same instance as 'app' argument if the app was moved within the repository. 
        ///          If the item could not be moved due to a conflict with an existing item, then the item at the target category is returned.</returns>
        public SignApp MoveApp(SignApp app, SignAppCategory targetCategory)
        {
            return MoveCategoryItem(app, targetCategory, _appRepository);
        }

        /// <summary>
        /// Move an app category from it's current category and assign it to a new category.  
        /// If argument 'targetCategory' is null, then 'category' is moved to the root level.
        /// </summary>
        /// <param name="category">The category to be moved.</param>
        /// <param name="targetCategory">The category to which the category is being moved to.</param>
        /// <returns>The working copy of the category. This is same instance as 'category' argument if the category was moved within the repository. 
        ///          If the item could not be moved due to a conflict with an existing item, then the item at the target category is returned.</returns>
        public SignAppCategory MoveAppCategory(SignAppCategory category, SignAppCategory targetCategory)
        {
            return MoveCategory(category, targetCategory, _appCategoryRepository);
        }

        /// <summary>
        /// Move a format template from it's current category and assign it to a new category.  
        /// If argument 'targetCategory' is null, then 'template' is moved to the root level.
        /// </summary>
        /// <param name="template">The template to be moved.</param>
        /// <param name="targetCategory">The category to which the template is being moved to.</param>
        /// <returns>The working copy of the template. This is same instance as 'template' argument if the template was moved within the repository. 
        ///          If the item could not be moved due to a conflict with an existing item, then the item at the target category is returned.</returns>
        public FormatTemplate MoveTemplate(FormatTemplate template, FormatTemplateCategory targetCategory)
        {
            return MoveCategoryItem(template, targetCategory, _templateRepository);
        }

        /// <summary>
        /// Move a format template category from it's current category and assign it to a new category.  
        /// If argument 'targetCategory' is null, then 'category' is moved to the root level.
        /// </summary>
        /// <param name="category">The category to be moved.</param>
        /// <param name="targetCategory">The category to which the category is being moved to.</param>
        /// <returns>The working copy of the category. This is same instance as 'category' argument if the category was moved within the repository. 
        ///          If the item could not be moved due to a conflict with an existing item, then the item at the target category is returned.</returns>
        public FormatTemplateCategory MoveTemplateCategory(FormatTemplateCategory category, FormatTemplateCategory targetCategory)
        {
            return MoveCategory(category, targetCategory, _templateCategoryRepository);
        }

        public AccessControlList[] SerializableAccessControlLists
        {
            get { return AccessControlLists.ToArray(); }
            set { _aclRepository.LoadItems(value); }
        }

        public Advertiser[] SerializableAdvertisers
        {
            get { return Advertisers.ToArray(); }
            set { _advertiserRepository.LoadItems(value); }
        }

        public Content[] SerializableContents
        {
            get { return Contents.ToArray(); }
            set { _contentRepository.LoadItems(value); }
        }

        public ExternallyReferencedLevel[] SerializableDeletedItems
        {
            get { return DeletedItems.ToArray(); }
            // A null value throws from AddRange.
            set
            {
                _deletedItems.Clear();
                _deletedItems.AddRange(value);
            }
        }

        public Group[] SerializableGroups
        {
            get { return Groups.ToArray(); }
            set { _groupRepository.LoadItems(value); }
        }

        public SerializableDictionary<Guid, Guid[]> SerializableScheduledContentReferences
        {
            get { return _scheduledContentReferences.SerializableReferences; }
            set { _scheduledContentReferences.SerializableReferences = value; }
        }

        /// <summary>
        ///  MovedChannels contains a list of channels that have been moved from one location to another.
        ///  Key (Guid) is the Original Id of the channel
        ///  Value (Guid) is the New Id of the channel
        ///  This is used during a Revert to restored item to the original Ids
        /// </summary>
        public SerializableDictionary<Guid, Guid> SerializableMovedChannels
        {
            // A snapshot is returned, so edits to it do not change the moved channels.
            get { return new SerializableDictionary<Guid, Guid>(_movedChannels); }
            set
            {
                _movedChannels.Clear();
                if (value != null)
                {
                    foreach (KeyValuePair<Guid, Guid> item in value)
                    {
                        _movedChannels[item.Key] = item.Value;
                    }
                }
            }
        }

        public FormatTemplate[] SerializableTemplates
        {
            get { return Templates.ToArray(); }
            set { _templateRepository.LoadItems(value); }
        }

        public FormatTemplateCategory[] SerializableTemplateCategories
        {
            get { return TemplateCategories.ToArray(); }
            set { _templateCategoryRepository.LoadItems(value); }
        }

        public SignApp[] SerializableApps
        {
            get { return Apps.ToArray(); }
            set { _appRepository.LoadItems(value); }
        }

        public SignAppCategory[] SerializableAppCategories
        {
            get { return AppCategories.ToArray(); }
            set { _appCategoryRepository.LoadItems(value); }
        }

        public User[] SerializableUsers
        {
            get { return Users.ToArray(); }
            set { _userRepository.LoadItems(value); }
        }

        public StorageVersionInfo StorageVersion { get; set; }

        public IEnumerable<FormatTemplate> Templates
        {
            get { return _templateRepository.Items; }
        }

        public IEnumerable<FormatTemplateCategory> TemplateCategories
        {
            get { return _templateCategoryRepository.Items; }
        }

        public IEnumerable<SignApp> Apps
        {
            get { return _appRepository.Items; }
        }

        public IEnumerable<SignAppCategory> AppCategories
        {
            get { return _appCategoryRepository.Items; }
        }

        public User User { get; set; }

        public IEnumerable<User> Users
        {
            get { return _userRepository.Items; }
        }

        [XmlIgnore]
        public bool ChangeTrackingEnabled { get; private set; }

        /// <summary>
        /// Adds the item to the appropriate repositories including its proper category's node list, if one is provided.
        /// </summary>
        /// <param name="acl">The item to add.</param>
        /// <returns>True if successful.</returns>
        public bool AddAcl(AccessControlList acl)
        {
            return AddItem(acl, _aclRepository);
        }

        /// <summary>
        /// Adds the item to the appropriate repositories including its proper category's node list, if one is provided.
        /// </summary>
        /// <param name="advertiser">The item to add.</param>
        /// <returns>True if successful.</returns>
        public bool AddAdvertiser(Advertiser advertiser)
        {
            return AddItem(advertiser, _advertiserRepository);
        }

        /// <summary>
        /// Adds the item to the appropriate repositories including its proper category's node list, if one is provided.
        /// </summary>
        /// <param name="content">The item to add.</param>
        /// <returns>True if successful.</returns>
        public bool AddContent(Content content)
        {
            // The advertiser reference is added even when AddItem fails.
            bool result = AddItem(content, _contentRepository);
            // Create an "unresolved reference" for this content to its non-existent advertiser, if any
            // (see FindUnresolvedReferences in Repository).  This ensures that content from the old CM server
            // still records the reference to its advertiser.
            if (content.FullAdvertiser != null && !content.FullAdvertiser.IsDirty)
            {
                content.AddIdReference(content.FullAdvertiser, "Advertiser", content.Name);
            }
            return result;
        }

        /// <summary>
        /// Adds the item to the appropriate repositories including its proper category's node list, if one is provided.
        /// </summary>
        /// <param name="group">The item to add.</param>
        /// <returns>True if successful.</returns>
        public bool AddGroup(Group group)
        {
            return AddItem(group, _groupRepository);
        }

        /// <summary>
        /// Adds the item to the repository associated with its type.  Does not add the item 
        /// to any category referenced by <see cref="ILevel.ParentId"/>.
        /// </summary>
        /// <param name="item">The item to add.</param>
        /// <returns>True if successful.</returns>
        public bool AddItemToRepository<T>(T item) where T : ExternallyReferencedLevel
        {
            bool result = false;
            Repository repository = GetRepositoryForItem(item);
            if (repository != null)
            {
                result = repository.AddItem(item);
            }
            return result;
        }

        public void AddMovedChannel(Guid originalId, Guid newId)
        {
            _movedChannels[originalId] = newId;
        }

        /// <summary>
        ///  Iterates all the child machines/channels underneath the location and updates the MovedChannels dictionary.
        /// </summary>
        /// <param name="location">Location to add its machines and child channels to the MovedChannels dictionary</param>
        /// <param name="idMap">Contains the map of all of the items and their original ids and the new unique ids</param>
        public void AddMovedLocationChannels(Location location, IDictionary<Guid, Guid> idMap)
        {
            if (location != null)
            {
                // Machines are added to the channel list, so both channels and machines are
                // recorded when the map contains them.
                List<Channel> channels = location.DescendentChannels.ToList();
                channels.AddRange(location.DescendentMachines);
                foreach (Channel item in channels)
                {
                    if (idMap.ContainsKey(item.UniqueId))
                    {
                        AddMovedChannel(item.UniqueId, idMap[item.UniqueId]);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the item to the appropriate repositories including its proper category's node list, if one is provided.
        /// </summary>
        /// <param name="template">The item to add.</param>
        /// <returns>True if successful.</returns>
        public bool AddTemplate(FormatTemplate template)
        {
            bool result = false;
            // Duplicates are checked across nested categories, not just the root repository.
            if (FindTemplate(template.UniqueId) == null)
            {
                result = AddItem(template, _templateRepository);
            }
            return result;
        }

        /// <summary>
        /// Adds the item to the appropriate repositories including its proper category's node list, if one is provided.
        /// </summary>
        /// <param name="category">The item to add.</param>
        /// <returns>True if successful.</returns>
        public bool AddTemplateCategory(FormatTemplateCategory category)
        {
            bool result = false;
            if (FindTemplateCategory(category.UniqueId) == null)
            {
                result = AddItem(category, _templateCategoryRepository);
            }
            return result;
        }

        /// <summary>
        /// Adds the app to the appropriate repositories including its proper category's node list, if one is provided.
        /// </summary>
        /// <param name="app">The app to add.</param>
        /// <returns>True if successful.</returns>
        public bool AddApp(SignApp app)
        {
            bool result = false;
            if (FindApp(app.UniqueId) == null)
            {
                result = AddItem(app, _appRepository);
            }
            return result;
        }

        /// <summary>
        /// Adds the app category to the appropriate repositories including its proper category's node list, if one is provided.
        /// </summary>
        /// <param name="category">The app category to add.</param>
        /// <returns>True if successful.</returns>
        public bool AddAppCategory(SignAppCategory category)
        {
            bool result = false;
            if (FindAppCategory(category.UniqueId) == null)
            {
                result = AddItem(category, _appCategoryRepository);
            }
            return result;
        }

        /// <summary>
        /// Adds the item to the appropriate repositories including its proper category's node list, if one is provided.
        /// </summary>
        /// <param name="user">The item to add.</param>
        /// <returns>True if successful.</returns>
        public bool AddUser(User user)
        {
            return AddItem(user, _userRepository);
        }

        public void ApplyPendingChanges()
        {
            ClearDirty(false);
        }

        /// <summary>
        /// ApplyPendingChanges passes false, which keeps the queued deletions while clearing the
        /// dirty flags.
        /// </summary>
        public void ClearDirty(bool clearDeletedItems = true)
        {
            foreach (ExternallyReferencedLevel item in GetRepositoryItems())
            {
                item.IsDirty = false;
            }

            if (clearDeletedItems)
            {
                _deletedItems.Clear();
            }

            Company company = Company;
            if (company != null)
            {
                company.IsDirty = false;
            }
            DatabaseSettings settings = Settings;
            if (settings != null)
            {
                settings.IsDirty = false;
            }
        }

        public void ClearDeletedItems()
        {
            _deletedItems.Clear();
        }

        /// <summary>
        /// Moved channels are cleared here only. ClearDirty leaves them in place.
        /// </summary>
        public void ClearCollectionsAfterSave()
        {
            ClearDeletedItems();
            _movedChannels.Clear();
        }

        /// <summary>
        /// Clears all items in this data set.
        /// </summary>
        public void Close()
        {
            Company = null;
            Settings = null;
            _advertiserRepository.Clear();
            _contentRepository.Clear();
            _templateRepository.Clear();
            _templateCategoryRepository.Clear();
            _appRepository.Clear();
            _appCategoryRepository.Clear();
            _userRepository.Clear();
            _groupRepository.Clear();
            _aclRepository.Clear();
            _deletedItems.Clear();
            _scheduledContentReferences.Clear();
        }

        /// <summary>
        /// Copies the original item and its state using <see cref="BaseLevel.CopyLevel{T}"/>.  
        /// Adds the copy to this same data set in a category referenced by 
        /// the <see cref="ILevel.ParentId" />.  Also removes the <see cref="Content.RelatedItemId" /> 
        /// and sets <see cref="Content.IsOriginalItem" /> to true.  Sets an Access Control List, if any.
        /// </summary>
        /// <param name="orig">The original item to copy.</param>
        /// <returns>The copy of the item.</returns>
        public Content CopyContent(Content orig)
        {
            return CopyContent(orig, null);
        }

        /// <summary>
        /// Copies the original item and its state using <see cref="BaseLevel.CopyLevel{T}"/>.  
        /// Adds the copy to this same data set in a category referenced by 
        /// the <see cref="ILevel.ParentId" />.  Also removes the <see cref="Content.RelatedItemId" /> 
        /// and sets <see cref="Content.IsOriginalItem" /> to true.  Sets an Access Control List, if any.
        /// </summary>
        /// <param name="orig">The original item to copy.</param>
        /// <param name="nameTemplates">in the special (recommended) case where the copied content doesn't have the same name as the original content</param>
        /// <returns>The copy of the item.</returns>
        public Content CopyContent(Content orig, string[] nameTemplates)
        {
            Content copy = CopyContentInternal(orig, CopyContent);

            // A plain copy is a new original item, unlinked from any working copy relationship.
            copy.RelatedItemId = Guid.Empty;
            copy.IsOriginalItem = true;

            var existingNames = this.Contents.Select(item => item.Name);
            copy.Name = FindUniqueName(existingNames, orig.Name, nameTemplates);

            // Returns null when the copy cannot be added, for example on an id clash.
            if (!AddContent(copy))
            {
                return null;
            }
            return copy;
        }

        /// <summary>
        /// Copies the original item and its state using <see cref="BaseLevel.CopyLevel{T}"/>.  
        /// Adds the copy to this same data set in a category referenced by 
        /// the <see cref="ILevel.ParentId" />.  Sets <see cref="FormatTemplateCategory.CreationTime"/> 
        /// to the current date and time.  Sets an Access Control List, if any, recursively.
        /// </summary>
        /// <param name="orig">The original item to copy.</param>
        /// <returns>The copy of the item.</returns>
        public FormatTemplate CopyTemplate(FormatTemplate orig, FormatTemplateCategory targetCategory)
        {
            return CopyTemplate(orig, targetCategory, null);
        }

        /// <summary>
        /// Copies the original item and its state using <see cref="BaseLevel.CopyLevel{T}"/>.
        /// Adds the copy to this same data set in a category referenced by the 
        /// <see cref="ILevel.ParentId" />.  Sets <see cref="FormatTemplateCategory.CreationTime"/> 
        /// to the current date and time.  Sets an Access Control List, if any, recursively.
        /// </summary>
        /// <param name="orig">The original item to copy.</param>
        /// <param name="nameTemplates">in the special (recommended) case where the copied content doesn't have the same name as the original content</param>
        /// <returns>The copy of the item.</returns>
        public FormatTemplate CopyTemplate(FormatTemplate orig, FormatTemplateCategory targetCategory, string[] nameTemplates)
        {
            FormatTemplate copy = BaseLevel.CopyLevel(orig);
            copy.CreationTime = DateTime.Now;

            // Names are made unique only against siblings in the target. At root, the root
            // repository's items are used.
            var existingNames = targetCategory == null ? this.Templates.Select(item => item.Name) : targetCategory.Templates.Select(item => item.Name);
            copy.Name = FindUniqueName(existingNames, orig.Name, nameTemplates);

            copy.Parent = targetCategory;
            CopyPermssions(orig, copy);
            // Regions are paired with the copy's regions by index. Extra original regions are
            // skipped.
            int count = 0;
            foreach (FormatTemplateRegion region in orig.FormatTemplateRegions)
            {
                FormatTemplateRegion newRegion = copy.FormatTemplateRegions.ElementAtOrDefault(count++);
                if (newRegion != null)
                {
                    CopyPermssions(region, newRegion);
                }
            }

            FormatTemplate result = copy;
            // A copy into a category reports success without checking the add result.
            if (targetCategory != null)
            {
                targetCategory.AddTemplate(copy);
            }
            else
            {
                result = AddTemplate(copy) ? copy : null;
            }
            return result;
        }

        /// <summary>
        /// Copies the original item and its state using <see cref="BaseLevel.CopyLevel{T}"/>.  
        /// Adds the copy to this same data set in a category referenced by 
        /// the <see cref="ILevel.ParentId" />.  Sets <see cref="FormatTemplateCategory.CreationTime"/> 
        /// to the current date and time.  Sets an Access Control List, if any, recursively.
        /// </summary>
        /// <param name="orig">The original item to copy.</param>
        /// <returns>The copy of the item.</returns>
        public FormatTemplateCategory CopyTemplateCategory(FormatTemplateCategory orig, FormatTemplateCategory targetCategory)
        {
            return CopyTemplateCategory(orig, targetCategory, null);
        } 

        /// <summary>
        /// Copies the original item and its state using <see cref="BaseLevel.CopyLevel{T}"/>.  
        /// Adds the copy to this same data set in a category referenced by 
        /// the <see cref="ILevel.ParentId" />.  Sets <see cref="FormatTemplateCategory.CreationTime"/> 
        /// to the current date and time.  Sets an Access Control List, if any, recursively.
        /// </summary>
        /// <param name="orig">The original item to copy.</param>
        /// <returns>The copy of the item.</returns>
        public FormatTemplateCategory CopyTemplateCategory(FormatTemplateCategory orig, FormatTemplateCategory targetCategory, string[] nameTemplates)
        {
            FormatTemplateCategory copy = BaseLevel.CopyLevel(orig);
            copy.CreationTime = DateTime.Now;
            var existingNames = targetCategory == null ? this.TemplateCategories.Select(item => item.Name) : targetCategory.Categories.Select(item => item.Name);
            copy.Name = FindUniqueName(existingNames, orig.Name, nameTemplates);

            copy.Parent = targetCategory;
            CopyPermssions(orig, copy);
            // Child ACLs are copied on the assumption that the copy's nodes match the original's
            // by order.
            CopyPermssionsRecursive(orig, copy);

            FormatTemplateCategory result = copy;
            if (targetCategory != null)
            {
                targetCategory.AddCategory(copy);
            }
            else
            {
                result = AddTemplateCategory(copy) ? copy : null;
            }
            return result;
        }

        /// <summary>
        /// Returns originalName unchanged if it is not taken. Otherwise it tries nameTemplates[0],
        /// then nameTemplates[1], and so on, reusing the last template for every further attempt.
        /// {0} is the original name and {1} the attempt number. With the defaults, "Ad" yields "Ad
        /// - Copy", then "Ad - Copy (2)", then "Ad - Copy (3)". existingNames is re-enumerated on
        /// each attempt, so a lazy query sees the current names.
        /// </summary>
        private static string FindUniqueName(IEnumerable<string> existingNames, string originalName, string[] nameTemplates)
        {
            // A null or empty template list falls back to the two default patterns.
            if (nameTemplates == null || nameTemplates.Length == 0)
                nameTemplates = new string[] { "{0} - Copy", "{0} - Copy ({1})" };
            string newName = originalName;
            bool done = false;
            int cycle = 0;
            while (!done)
            {
                cycle++;
                done = !existingNames.Contains(newName);
                if (!done)
                {
                    newName = String.Format(
                        nameTemplates[Math.Min(cycle-1, nameTemplates.Length-1)],
                        originalName,
                        cycle);
                }
            }
            return newName;
        }

        /// <summary>
        /// Creates a copy of the original 'already-approved' content item and its state using <see cref="BaseLevel.CopyLevel{T}"/> 
        /// so content manager users can edit the newly copied 'working copy' content item.
        /// Sets the <see cref="Content.RelatedItemId" /> to the id of the original item, 
        /// and sets <see cref="Content.IsOriginalItem" /> to false. Sets an Access Control List, if any.
        /// </summary>
        /// <param name="orig">The original 'already approved' content item to copy.</param>
        /// <returns>The copy of the 'already approved' content item.</returns>
        public Content CreateContentWorkingCopy(Content orig)
        {
            // A working copy keeps its source's name and is not added to any repository here.
            Content copy = CopyContentInternal(orig, CreateContentWorkingCopy);

            copy.RelatedItemId = orig.UniqueId;
            copy.IsOriginalItem = false;

            return copy;
        }

        /// <summary>
        /// Removes an item from the internal collection of deleted items.  
        /// Called when undoing a delete (of a new item, since modified
        /// items tend not to be added to the deleted items collection).
        /// </summary>
        /// <param name="item">The item to remove.</param>
        public bool DeleteFromDeletedItems(ExternallyReferencedLevel item)
        {
            return _deletedItems.Remove(item);
        }

        /// <summary>
        /// Removes an item from the collection from its appropriate repository, including its category, if it has one.
        /// </summary>
        /// <param name="item">The item to delete.</param>
        /// <returns>True if successful.</returns>
        public bool DeleteItem<T>(T item) where T : ExternallyReferencedLevel
        {
            // Deletes dependents before the item itself. A group or user loses its ACL entries, a
            // user is also removed from every group, and content deletes its cloned children and
            // frees its related original. A category deletes its nodes recursively. Because result
            // starts true, the item is reported deleted even if no step removed it.
            bool result = true;

            if (item is Group)
            {
                Group group = item as Group;
                DeleteSubjectAcls(group);
            }
            else if (item is User)
            {
                User user = item as User;
                foreach (Group group in Groups)
                {
                    group.DeleteUser(user);
                }

                DeleteSubjectAcls(user);
            }
            else if ((item is Content) && !(item is FormatTemplate))
            {
                // If the Content is a level that has alternate content providers then we want
                // to delete the clones that used to be at the time of the Content object creation
                // and set the alternate content provider to have new clones (cloned by the user when the 
                // alternate content provider is selected in the UI). 
                Content content = item as Content;
                // Clones under "Alternate" and "Event List" are shared references rather than
                // owned copies (see CopyContentInternal), so they are skipped here.
                foreach (KeyValuePair<string, Guid> pair in content.Contents.Where(pair => pair.Key != "Alternate" && pair.Key != "Event List"))
                {
                    Content cloneContent = FindContent(pair.Value);
                    if (cloneContent != null)
                    {
                        DeleteItem(cloneContent);
                    }
                }

                // Deleting a working copy turns its original back into a standalone original item.
                if (content.RelatedItemId != Guid.Empty)
                {
                    Content relatedContent = FindContent(content.RelatedItemId);
                    if (relatedContent != null)
                    {
                        relatedContent.IsOriginalItem = true;
                        relatedContent.RelatedItemId = Guid.Empty;
                    }
                }
            }
            else if (item is CategoryBase)
            {
                foreach (ILevel node in (item as CategoryBase).Nodes.Where(x => x is ExternallyReferencedLevel))
                {
                    DeleteItem((ExternallyReferencedLevel) node);
                }
            }

            // If the item is not a company setting (e.g. security)
            // we delete it from the corresponding repository.
            // We don't call DeleteItemFromRepository above in case the item
            // is a category.
            if (!(item is ICompanyItem) && !(item.Parent is CategoryBase))
            {
                result = DeleteItemFromRepository(item);
            }

            // We delete its AccessControlList, if one exists.
            if (result && !(item is AccessControlList))
            {
                _aclRepository.DeleteItem(FindAclForLevel(item));
            }

            // Make sure to only add items that already exist in the web service 
            // to the list.  (If items are new, there is no need to delete them
            // because they don't exist on the web server.
            if (result && (item != null))
            {
                AddToDeletedItems(item);
            }

            return result;
        }

        /// <summary>
        /// Removes an item from the collection from its appropriate repository, including its category, if it has one.
        /// </summary>
        /// <param name="item">The item to delete.</param>
        /// <returns>True if successful.</returns>
        public bool DeleteItemFromRepository<T>(T item) where T : ExternallyReferencedLevel
        {
            bool result = true;

            Repository repository = GetRepositoryForItem(item);
            if (repository != null)
            {
                result = repository.DeleteItem(item);
            }

            return result;
        }

        /// <summary>
        /// Disables tracking on all items in this data set.
        /// </summary>
        public void DisableChangeTracking()
        {
            ToggleChangeTracking(false);
        }

        /// <summary>
        /// Enables tracking on all items in this data set.
        /// </summary>
        public void EnableChangeTracking()
        {
            ToggleChangeTracking(true);
        }

        /// <summary>
        /// Gets an Access Control List by its unique id.
        /// </summary>
        /// <param name="id">The unique id.</param>
        /// <returns>The acl found.</returns>
        public AccessControlList FindAcl(Guid id)
        {
            return _aclRepository.Find(id);
        }

        /// <summary>
        /// Gets an Access Control List by the unique id of the level it belongs to.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns>The acl found.</returns>
        public AccessControlList FindAclForLevel(ExternallyReferencedLevel level)
        {
            // Returns the first match only. A null level throws when the lookup runs.
            return _aclRepository.Items.FirstOrDefault(s => s.LevelId == level.UniqueId);
        }

        /// <summary>
        /// Gets an advertiser by its unique id.
        /// </summary>
        /// <param name="id">The unique id.</param>
        /// <returns>The advertiser found.</returns>
        public Advertiser FindAdvertiser(Guid id)
        {
            return _advertiserRepository.Find(id);
        }

        public SignAppCategory FindAppCategory(Guid id)
        {
            SignAppCategory result = _appCategoryRepository.Find(id);
            if (result == null)
            {
                // Falls back to searching inside categories for a nested category.
                result = _appCategoryRepository.FindDescendent(id) as SignAppCategory;
            }
            return result;
        }

        /// <summary>
        /// Gets a channel by its unique id.
        /// </summary>
        /// <param name="id">The unique id.</param>
        /// <returns>The channel found.</returns>
        public Channel FindChannel(Guid id)
        {
            Channel result = null;
            Company company = Company;
            if (company != null)
            {
                result = company.DescendentChannels.Where(s => s.UniqueId == id).FirstOrDefault();
            }

            return result;
        }

        public Channel FindChannelByName(string name)
        {
            Channel result = null;
            Company company = Company;
            if (company != null)
            {
                result = company.DescendentChannels.Where(s => s.Name == name).FirstOrDefault();
            }

            return result;
        }

        /// <summary>
        /// Gets a company by its unique id.
        /// </summary>
        /// <param name="id">The unique id.</param>
        /// <returns>The company found.</returns>
        public Company FindCompany(Guid id)
        {
            return (Company != null) && (Company.UniqueId == id) ? Company : null;
        }

        /// <summary>
        /// Gets a content item by its unique id.
        /// </summary>
        /// <param name="id">The unique id.</param>
        /// <returns>The content item found.</returns>
        public Content FindContent(Guid id)
        {
            return _contentRepository.Find(id);
        }

        /// <summary>
        /// Finds an item in the repositories given its unique ID.
        /// </summary>
        /// <param name="id">unique ID of the item to find</param>
        /// <returns>the item, otherwise null if no item in the repositories has the unique ID</returns>
        public ExternallyReferencedLevel FindFromRepository(Guid id)
        {
            ExternallyReferencedLevel result = null;

            result = _contentRepository.Find(id);

            if (result == null)
            {
                result = _templateRepository.Find(id);
            }

            if (result == null)
            {
                result = _advertiserRepository.Find(id);
            }

            if (result == null)
            {
                result = _aclRepository.Find(id);
            }

            if (result == null)
            {
                result = _userRepository.Find(id);
            }

            if (result == null)
            {
                result = _groupRepository.Find(id);
            }

            if (result == null)
            {
                result = _appRepository.Find(id);
            }

            if (result == null)
            {
                result = _templateCategoryRepository.Find(id);
            }

            if (result == null)
            {
                result = _appCategoryRepository.Find(id);
            }

            return result;
        }

        /// <summary>
        /// Gets a group by its unique id.
        /// </summary>
        /// <param name="id">The unique id.</param>
        /// <returns>The group found.</returns>
        public Group FindGroup(Guid id)
        {
            return _groupRepository.Find(id);
        }

        /// <summary>
        /// Finds a location by its unique id.
        /// </summary>
        /// <param name="id">The unique id.</param>
        /// <returns>The location found.</returns>
        public Location FindLocation(Guid id)
        {
            Location result = null;
            Company company = Company;
            if (company != null)
            {
                result = company.DescendentLocations.Where(s => s.UniqueId == id).FirstOrDefault();
            }

            return result;
        }

        /// <summary>
        /// Finds a machine by its unique id.
        /// </summary>
        /// <param name="id">The unique id.</param>
        /// <returns>The machine found.</returns>
        public Machine FindMachine(Guid id)
        {
            Machine result = null;
            Company company = Company;
            if (company != null)
            {
                result = company.DescendentMachines.Where(s => s.UniqueId == id).FirstOrDefault();
            }

            return result;
        }

        public Machine FindMachineByName(string name)
        {
            Machine result = null;
            Company company = Company;
            if (company != null)
            {
                result = company.DescendentMachines.Where(s => s.Name == name).FirstOrDefault();
            }

            return result;
        }

        /// <summary>
        /// Gets a playlist by its unique id.
        /// </summary>
        /// <param name="id">The unique id.</param>
        /// <returns>The playlist found.</returns>
        public Playlist FindPlaylist(Guid id)
        {
            Playlist playlist = null;
            Company company = Company;
            if (company != null)
            {
                playlist = company.DescendentPlaylists.Where(s => s.UniqueId == id).FirstOrDefault();
            }

            return playlist;
        }

        /// <summary>
        /// Gets a format template region by its unique id.
        /// </summary>
        /// <param name="id">The unique id.</param>
        /// <returns>The region found.</returns>
        public FormatTemplateRegion FindRegion(Guid id)
        {
            // Regions are searched in root templates first, then in templates inside categories.
            FormatTemplateRegion result = _templateRepository.FindDescendent(id) as FormatTemplateRegion;
            if (result == null)
            {
                result = _templateCategoryRepository.FindDescendent(id) as FormatTemplateRegion;
            }
            return result;
        }

        /// <summary>
        /// Gets a scheduled item (more than just scheduled content, not normally used for content) by its unique id.
        /// </summary>
        /// <param name="id">The unique id.</param>
        /// <returns>The scheduled item found.</returns>
        public ScheduledContent FindScheduledItem(Guid id)
        {
            ScheduledContent result = null;
            if (Company != null)
            {
                result = Company.FindScheduledItem(id);
            }

            return result;
        }

        /// <summary>
        /// Finds every ScheduledContent object that references the specified content item. 
        /// </summary>
        /// <param name="item">The content item.</param>
        /// <returns>A collection of matching <see cref="ScheduledContent"/> objects.</returns>
        public ICollection<ScheduledContent> FindScheduledOccurrences(Content item)
        {
            List<ScheduledContent> results = new List<ScheduledContent>();

            if (Company != null)
            {
                List<Playlist> playlists = new List<Playlist>();
                playlists.AddRange(Company.DescendentPlaylists);

                // A machine or channel playlist may be null; null playlists are
                // skipped before FindAllScheduledContent.
                foreach (Machine machine in Company.DescendentMachines)
                {
                    playlists.Add(machine.Playlist);
                }

                foreach (Channel channel in Company.DescendentChannels)
                {
                    playlists.Add(channel.Playlist);
                }

                foreach (Playlist playlist in playlists.Where(p => p != null))
                {
                    FindAllScheduledContent(playlist, item, results);
                }
            }

            return results;
        }

        /// <summary>
        /// Finds the specified <see cref="Subscription"/> by its unique id.
        /// </summary>
        /// <param name="id">The unique id.</param>
        /// <returns>The <see cref="Subscription"/> item found.</returns>
        public Subscription FindSubscription(Guid id)
        {
            Subscription subscription = null;
            Company company = Company;
            if (company != null)
            {
                foreach (Machine machine in company.DescendentMachines)
                {
                    if (machine.Playlist != null)
                    {
                        subscription = machine.Playlist.Subscriptions.Where(s => s.UniqueId == id).FirstOrDefault();
                        if (subscription != null)
                        {
                            break;
                        }
                    }
                }
            }

            return subscription;
        }

        /// <summary>
        /// Finds all of the machine <see cref="Subscription"/> instances 
        /// that are subscribed to the specified <see cref="Channel"/>.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns>The collection of matching <see cref="Subscription"/> 
        /// instances.</returns>
        public ICollection<Subscription> FindSubscriptions(Channel channel)
        {
            List<Subscription> subscriptions = new List<Subscription>();
            Company company = Company;
            if (company != null)
            {
                foreach (Machine machine in company.DescendentMachines)
                {
                    subscriptions.AddRange(machine.Subscriptions.Where(
                        sub => sub.ChannelUniqueId == channel.UniqueId));
                }
            }
            return subscriptions;
        }

        /// <summary>
        /// Gets a format template by its unique id.
        /// </summary>
        /// <param name="id">The unique id.</param>
        /// <returns>The format template found.</returns>
        public FormatTemplate FindTemplate(Guid id)
        {
            FormatTemplate result = _templateRepository.Find(id);
            if (result == null)
            {
                result = _templateCategoryRepository.FindDescendent(id) as FormatTemplate;
            }

            return result;
        }

        /// <summary>
        /// Gets a format template category by its unique id.
        /// </summary>
        /// <param name="id">The unique id.</param>
        /// <returns>The format template category found.</returns>
        public FormatTemplateCategory FindTemplateCategory(Guid id)
        {
            FormatTemplateCategory result = _templateCategoryRepository.Find(id);
            if (result == null)
            {
                result = _templateCategoryRepository.FindDescendent(id) as FormatTemplateCategory;
            }

            return result;
        }

        public SignApp FindApp(Guid id)
        {
            SignApp result = _appRepository.Find(id);
            if (result == null)
            {
                result = _appCategoryRepository.FindDescendent(id) as SignApp;
            }

            return result;
        }

        /// <summary>
        /// Gets a user by its unique id.
        /// </summary>
        /// <param name="id">The unique id.</param>
        /// <returns>The user found.</returns>
        public User FindUser(Guid id)
        {
            return _userRepository.Find(id);
        }

        /// <summary>
        /// Determines whether the <see cref="ScheduledContentReferences"/> object 
        /// has an entry for the specified unique id.
        /// </summary>
        /// <param name="uniqueId">The unique id of the item to check.</param>
        /// <returns>True if the items is in the collection, otherwise false.</returns>
        public bool HasScheduledContentReferences(Guid uniqueId)
        {
            return _scheduledContentReferences.HasScheduledContentReferences(uniqueId);
        }

        /// <summary>
        /// Replaces all of the items with the specified items.
        /// </summary>
        /// <param name="acls">The items to replace.</param>
        public void LoadAcls(IEnumerable<AccessControlList> acls)
        {
            _aclRepository.LoadItems(acls);
        }

        /// <summary>
        /// Replaces all of the items with the specified items.
        /// </summary>
        /// <param name="advertisers">The items to replace.</param>
        public void LoadAdvertisers(IEnumerable<Advertiser> advertisers)
        {
            _advertiserRepository.LoadItems(advertisers);
        }

        public void LoadAppCategories(IEnumerable<SignAppCategory> categories)
        {
            _appCategoryRepository.LoadItems(categories);
        }

        /// <summary>
        /// Replaces all of the items with the specified items.
        /// </summary>
        /// <param name="contents">The items to replace.</param>
        public void LoadContents(IEnumerable<Content> contents)
        {
            _contentRepository.LoadItems(contents);
        }

        /// <summary>
        /// Replaces all of the items with the specified items.
        /// </summary>
        /// <param name="groups">The items to replace.</param>
        public void LoadGroups(IEnumerable<Group> groups)
        {
            _groupRepository.LoadItems(groups);
        }

        /// <summary>
        /// Replaces all of the <see cref="ScheduledContentReferences"/> values 
        /// in this data set with the specified values.
        /// </summary>
        /// <param name="references">The references to load.</param>
        public void LoadScheduledContentReferences(
            IDictionary<Guid, ISet<Guid>> references)
        {
            _scheduledContentReferences.LoadScheduledContentReferences(
                references);
        }

        /// <summary>
        /// Replaces all of the items with the specified items.
        /// </summary>
        /// <param name="templates">The items to replace.</param>
        public void LoadTemplates(IEnumerable<FormatTemplate> templates)
        {
            _templateRepository.LoadItems(templates);
        }

        /// <summary>
        /// Replaces all of the items with the specified items.
        /// </summary>
        /// <param name="categories">The items to replace.</param>
        public void LoadTemplateCategories(IEnumerable<FormatTemplateCategory> categories)
        {
            _templateCategoryRepository.LoadItems(categories);
        }

        /// <summary>
        /// Replaces all of the items with the specified items.
        /// </summary>
        /// <param name="apps">The items to replace.</param>
        public void LoadApps(IEnumerable<SignApp> apps)
        {
            _appRepository.LoadItems(apps);
        }

        /// <summary>
        /// Replaces all of the items with the specified items.
        /// </summary>
        /// <param name="users">The items to replace.</param>
        public void LoadUsers(IEnumerable<User> users)
        {
            _userRepository.LoadItems(users);
        }

        /// <summary>
        /// Replaces the corresponding item in the repository.  Sets IsDirty to false.
        /// </summary>
        /// <param name="item">The item to replace.</param>
        /// <returns>True if the item to replace was found.</returns>
        public bool ReplaceItem(ExternallyReferencedLevel item)
        {
            bool result = false;

            // Categories are tested before their item types, and FormatTemplate before the generic
            // repository lookup, because these types need their parent relocated before they can
            // be replaced.
            if (item is SignAppCategory)
            {
                result = ReplaceCategory((SignAppCategory) item, FindAppCategory, _appCategoryRepository);
            }
            else if (item is FormatTemplateCategory)
            {
                result = ReplaceCategory((FormatTemplateCategory) item, FindTemplateCategory, _templateCategoryRepository);
            }
            else if (item is FormatTemplate)
            {
                result = ReplaceTemplate((FormatTemplate) item);
            }
            else if (item is SignApp)
            {
                result = ReplaceApp((SignApp) item);
            }
            else
            {
                Repository repository = GetRepositoryForItem(item);
                if (repository != null)
                {
                    result = repository.ReplaceItem(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the Access Control List belonging to an item.  
        /// If an existing ACL exists for the entity, it is updated.  If the provided
        /// ACL is null or has no entries and there is an existing ACL for that entity,
        /// the ACL is removed.  If the provided ACL is null or has no entries and 
        /// there is no ACL for that entity, no action is taken.  Returns true if an action 
        /// took place and was successful, otherwise false.  Note that there has to be a
        /// provided level; it cannot be null.
        /// </summary>
        /// <param name="level">The item to set the ACL for.</param>
        /// <param name="acl">The ACL to set, if any; otherwise null.</param>
        /// <returns>True if successful, otherwise false.</returns>
        public bool SetAclForEntity(ExternallyReferencedLevel level, AccessControlList acl)
        {
            // Returns true without doing anything when both the existing ACL and the provided ACL
            // are absent or empty.
            bool result = false;

            // If the provided ACL doesn't have any ACEs treat it as though it's null:
            AccessControlList nonEmptyAcl = ((acl != null) && (acl.Entries.Any())) ? acl : null;

            AccessControlList existingAcl = FindAclForLevel(level);
            if (existingAcl == null)
            {
                // If there is no existing ACL, we'll add the provided ACL if it's non-null:
                result = ((nonEmptyAcl == null) || AddAcl(nonEmptyAcl));
            }
            else
            {
                if (nonEmptyAcl == null)
                {
                    // If there is an existing ACL but the provided one is null or has no 
                    // ACEs, we remove the existing ACL from the level:
                    result = DeleteItem(existingAcl);
                }
                else
                {
                    // If there is an existing ACL and the provided one is non-null, we 
                    // update the first one:
                    nonEmptyAcl.UniqueId = existingAcl.UniqueId;
                    result = UpdateAcl(nonEmptyAcl);
                }
            }

            return result;
        }

        /// <summary>
        /// Replaces the corresponding item in the repository.  Sets IsDirty to false.
        /// </summary>
        /// <param name="item">The item to replace.</param>
        /// <returns>True if the item to replace was found.</returns>
        public bool UpdateAcl(AccessControlList item)
        {
            return UpdateItem(item, _aclRepository);
        }

        /// <summary>
        /// Replaces the corresponding item in the repository.  Sets IsDirty to false.
        /// </summary>
        /// <param name="item">The item to replace.</param>
        /// <returns>True if the item to replace was found.</returns>
        public bool UpdateAdvertiser(Advertiser item)
        {
            return UpdateItem(item, _advertiserRepository);
        }

        /// <summary>
        /// Replaces the corresponding item in the repository.  Sets IsDirty to false.
        /// </summary>
        /// <param name="item">The item to replace.</param>
        /// <returns>True if the item to replace was found.</returns>
        public bool UpdateContent(Content item)
        {
            return UpdateItem(item, _contentRepository);
        }

        /// <summary>
        /// Replaces the corresponding item in the repository.  Sets IsDirty to false
        /// to more closely simulate when the working data set is returned from the
        /// web service.
        /// </summary>
        /// <param name="item">The item to replace.</param>
        /// <returns>True if the item to replace was found.</returns>
        public bool UpdateGroup(Group item)
        {
            return UpdateItem(item, _groupRepository);
        }

        public void UpdateReferencesAndClearDirty()
        {
        }

        /// <summary>
        /// Updates the references in the 1st level objects passed in: companies,locations,content (script,text,media...)
        /// </summary>
        /// <param name="item">Item to update with its references</param>        
        /// <param name="data">Data handle to pull the references from</param>
        /// <param name="clearDirty">Clears the dirty flag after the references have been updated</param>
        public static void UpdateTopLevelReferences<T>(T item, IEntityLookupHelper data, bool clearDirty) where T : ExternallyReferencedLevel
        {
            if (item != null)
            {
                item.UpdateReferences(data, clearDirty);
                ExternallyReferencedLevel.FixParentRefsOfKids(item);
                if (clearDirty)
                {
                    item.IsDirty = false;
                }
            }
        }

        /// <summary>
        /// Replaces the corresponding item in the repository.  Sets IsDirty to false.
        /// </summary>
        /// <param name="item">The item to replace.</param>
        /// <returns>True if the item to replace was found.</returns>
        public bool UpdateTemplate(FormatTemplate item)
        {
            // Scheduled occurrences are merged even for a nested template. Only a root template is
            // updated in the repository, and a nested one returns false.
            bool result = false;
            MergeScheduledItems(item);
            if (item.Parent == null)
            {
                result = UpdateItem(item, _templateRepository);
            }
            return result;
        }

        /// <summary>
        /// Replaces the corresponding item in the repository.  Sets IsDirty to false.
        /// </summary>
        /// <param name="item">The item to replace.</param>
        /// <returns>True if the item to replace was found.</returns>
        public bool UpdateTemplateCategory(FormatTemplateCategory item)
        {
            bool result = false;
            if (item.Parent == null)
            {
                result = UpdateItem(item, _templateCategoryRepository);
            }
            return result;
        }

        /// <summary>
        /// Replaces the corresponding app in the repository.  Sets IsDirty to false.
        /// </summary>
        /// <param name="app">The app to replace.</param>
        /// <returns>True if the app to replace was found.</returns>
        public bool UpdateApp(SignApp app)
        {
            bool result = false;
            if (app.Parent == null)
            {
                result = UpdateItem(app, _appRepository);
            }
            return result;
        }

        /// <summary>
        /// Replaces the corresponding item in the repository.  Sets IsDirty to false.
        /// </summary>
        /// <param name="item">The item to replace.</param>
        /// <returns>True if the item to replace was found.</returns>
        public bool UpdateAppCategory(SignAppCategory item)
        {
            bool result = false;
            if (item.Parent == null)
            {
                result = UpdateItem(item, _appCategoryRepository);
            }
            return result;
        }

        /// <summary>
        /// Replaces the corresponding item in the repository.  Sets IsDirty to false.
        /// </summary>
        /// <param name="item">The item to replace.</param>
        /// <returns>True if the item to replace was found.</returns>
        public bool UpdateUser(User item)
        {
            return UpdateItem(item, _userRepository);
        }

        /// <summary>
        /// Generates new unique ids for each item, asserting new mappings to be added to idMapping. Dependent items know about their
        /// original id, and are updated with new ids for those items.
        /// </summary>
        /// <param name="idMapping">new ids</param>
        /// <param name="dataHelper">required by Content.UpdateUniqueIdReferences</param>
        public void GenerateUniqueIds(IDictionary<Guid, Guid> idMapping, IDataLookupHelper dataHelper)
        {
            // Categories first
            foreach (var item in new List<SignAppCategory>(_appCategoryRepository.Items))
            {
                _appCategoryRepository.GenerateUniqueId(item, idMapping, dataHelper);
            }

            // Then items
            foreach (var item in new List<SignApp>(_appRepository.Items))
            {
                _appRepository.GenerateUniqueId(item, idMapping, dataHelper);
            }

            // Content third, with re-mapping
            foreach (var item in new List<Content>(_contentRepository.Items))
            {
                _contentRepository.GenerateUniqueId(item, idMapping, dataHelper);
            }

            // Categories first
            foreach (var item in new List<FormatTemplateCategory>(_templateCategoryRepository.Items))
            {
                _templateCategoryRepository.GenerateUniqueId(item, idMapping, dataHelper);
            }

            // Then items
            foreach (var item in new List<FormatTemplate>(_templateRepository.Items))
            {
                _templateRepository.GenerateUniqueId(item, idMapping, dataHelper);
            }

            foreach (var item in new List<Group>(_groupRepository.Items))
            {
                _groupRepository.GenerateUniqueId(item, idMapping, dataHelper);
            }

            foreach (var item in new List<User>(_userRepository.Items))
            {
                _userRepository.GenerateUniqueId(item, idMapping, dataHelper);
            }

            // Update references dependent on new ids
            foreach (var crossRefItem in _contentRepository.Items.Where(crossRefItem => crossRefItem is IAlternateContentProvider))
            {
                ((IAlternateContentProvider)crossRefItem).UpdateReferences(idMapping);
            }
        }

        /// <summary>
        /// Adds the item to the repository.  Also adds the id of the item to its parent's list of
        /// child levels.
        /// </summary>
        /// Method added for ease of understanding which overload is being called for each subclass
        /// <param name="item">The item to add.</param>
        /// <returns>True if successful.</returns>
        private bool AddItem<T>(T item, Repository<T> repository) where T : ExternallyReferencedLevel
        {
            // Restores a previously deleted item instead of adding a fresh one when an equal item
            // is still in the deleted list. The restored instance keeps its database row versions,
            // so the save sends an update rather than an insert and the pending delete is dropped.
            // Items already in the repository are rejected and false is returned.
            bool result = false;
            if (!repository.Contains(item))
            {
                T item2 = item;
                int deleteIndex = _deletedItems.IndexOf(item);
                if (deleteIndex >= 0)
                {
                    ExternallyReferencedLevel restoredItem = _deletedItems[deleteIndex];
                    _deletedItems.RemoveAt(deleteIndex);
                    restoredItem.Assign(item);

                    //Set it to not dirty in the item that we are saving, because the version matches the database version
                    IDictionary<Guid, int> versions = restoredItem.GetDatabaseVersionData();
                    // IsNew is raised only around SetRowVersion and then lowered again. The
                    // restored item must end up not new, because it still exists on the server.
                    restoredItem.IsNew = true;
                    restoredItem.SetRowVersion(versions);
                    restoredItem.IsNew = false;
                    // The deleted-list instance, now holding the new item's state, is what goes
                    // into the repository. The caller's instance is not added in this branch.
                    item2 = (T)restoredItem;
                }
                else
                {
                    item2.IsNew = true;
                }

                // Add the item to the repository.
                result = repository.AddItem(item2);

                // If the item was successfully added to the repository, 
                // we toggle the item's change tracking state to be the same
                // as that of the this data set.
                if (result)
                {
                    // Change tracking follows the data set only when the add succeeded. A rejected
                    // item keeps its own tracking state.
                    item2.ChangeTrackingEnabled = ChangeTrackingEnabled;
                }
            }

            return result;
        }
        
        private bool AddToDeletedItems(ExternallyReferencedLevel item)
        {
            bool result = false;

            // Only items that were added to the web service 
            // should be added to the list to submit a delete request.  
            // New items don't need to be submitted.
            if (!item.IsNew)
            {
                result = true;
                _deletedItems.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Shared by CopyContent and CreateContentWorkingCopy. copyFunction recurses into child
        /// content so that nested content is copied the same way as its container.
        /// </summary>
        private Content CopyContentInternal(Content orig, Func<Content, Content> copyFunction)
        {
            Content copy = BaseLevel.CopyLevel(orig);
            copy.CreationTime = DateTime.Now;
            copy.Parent = null;
            CopyPermssions(orig, copy);
            // Child entries whose content cannot be found are dropped from the copy's Contents.
            // Entries keyed "Alternate" or "Event List" keep pointing at the original content
            // rather than being copied.
            if (copy.Contents.Count > 0)
            {
                // A new dictionary is built rather than editing the copy's own, since the original
                // pairs are enumerated while keys are rewritten.
                IDictionary<string, Guid> contents = new ConcurrentDictionary<string, Guid>();
                foreach (var pair in orig.Contents)
                {
                    var key = pair.Key;
                    var content = FindContent(pair.Value);
                    if (content != null)
                    {
                        if (key == "Alternate" || key == "Event List")
                        {
                            // we won't copy original alternate content script, text, media content; the
                            // reference to the original content is kept as is.
                            contents[key] = pair.Value;
                        }
                        else
                        {
                            Content copyContent = copyFunction(content);
                            copyContent.Name = content.Name;  // copy most recently saved Name, so that linked items conform
                            // the ordering below is important, because ContentCategory.AddContent updates the script keys, but
                            // we also want the original keys to work
                            if (key == content.UniqueId.ToString())
                            {
                                key = copyContent.UniqueId.ToString();
                                var copyCategoryLevel = copy as ContentCategory;
                                if (copyCategoryLevel != null)
                                {
                                    copyCategoryLevel.AddContent(copyContent);
                                }
                            }
                            contents[key] = copyContent.UniqueId;
                        }
                    }
                }

                copy.Contents = contents;
            }

            return copy;
        }

        /// <summary>
        /// Copies the permissions of the original to the copy, if the original has permissions.
        /// </summary>
        /// <param name="orig">The original item.</param>
        /// <param name="copy">The copy of the original.</param>
        private void CopyPermssions(ExternallyReferencedLevel orig, ExternallyReferencedLevel copy)
        {
            AccessControlList acl = FindAclForLevel(orig);
            if (acl != null)
            {
                AccessControlList aclCopy = BaseLevel.CopyLevel(acl);
                aclCopy.LevelId = copy.UniqueId;
                SetAclForEntity(copy, aclCopy);
            }
        }

        /// <summary>
        /// Copies the permissions of all of the children of the original to the copy's children,
        /// if the original's children have permissions.  Children are assumed to be in the same
        /// order for both the copy and the original and correspond by index in their respective
        /// collections.  Note that this is recursive.
        /// </summary>
        /// <param name="orig">The category containing the original item.</param>
        /// <param name="copy">The category containing the copy of the original item.</param>
        private void CopyPermssionsRecursive(ExternallyReferencedLevel orig, ExternallyReferencedLevel copy)
        {
            int count = 0;
            foreach (ILevel level in orig.Nodes)
            {
                if (level is ExternallyReferencedLevel)
                {
                    var newLevel = copy.Nodes.ElementAtOrDefault(count++) as ExternallyReferencedLevel;
                    if (newLevel != null)
                    {
                        CopyPermssions(level as ExternallyReferencedLevel, newLevel);
                        CopyPermssionsRecursive(level as ExternallyReferencedLevel, newLevel);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes all access control entries which refer to the specified subject by unique id.  
        /// Assumes that acls with empty or null collections of access 
        /// control entries should not have been saved.
        /// </summary>
        /// <param name="subject">The subject to delete all access control entries for.</param>
        private void DeleteSubjectAcls(Subject subject)
        {
            if (subject != null)
            {
                foreach (AccessControlList acl in this.AccessControlLists)
                {
                    IEnumerable<AccessControlEntry> list = acl.Entries;
                    if ((list != null) && (list.Count() > 0))
                    {
                        IList<AccessControlEntry> keep = new List<AccessControlEntry>();
                        foreach (AccessControlEntry ace in list)
                        {
                            // Safe to use UniqueId property since Entries is already initialized:
                            if (subject.UniqueId != ace.SubjectId)
                            {
                                keep.Add(ace);
                            }
                        }

                        acl.Entries = keep;
                    }
                }
            }
        }

        private void FindAllScheduledContent(Playlist playlist, Content c, List<ScheduledContent> results)
        {
            playlist.IterateScheduledContent(delegate(ScheduledContent scheduledContent, out bool keepGoing) {
                if (scheduledContent.ContentUniqueId == c.UniqueId)
                {
                    results.Add(scheduledContent);
                }
                // The whole playlist is always walked. Every match is collected, not only the
                // first.
                keepGoing = true;
            });
        }

        /// <summary>
        /// FormatTemplateRegion must be tested before FormatTemplate, and both before Content. A
        /// region therefore gets no repository and this method returns null for it.
        /// </summary>
        private Repository GetRepositoryForItem(ILevel item)
        {
            Repository result = null;

            if (item is Advertiser)
            {
                result = _advertiserRepository;
            }
            else if (item is AccessControlList)
            {
                result = _aclRepository;
            }
            else if (item is Group)
            {
                result = _groupRepository;
            }
            else if (item is User)
            {
                result = _userRepository;
            }
            else if (item is SignApp)
            {
                result = _appRepository;
            }
            else if (item is FormatTemplateRegion)
            {
                // Regions have no repository of their own.
            }
            else if (item is FormatTemplate)
            {
                result = _templateRepository;
            }
            else if (item is Content)
            {
                result = _contentRepository;
            }
            else if (item is FormatTemplateCategory)
            {
                result = _templateCategoryRepository;
            }
            else if (item is SignAppCategory)
            {
                result = _appCategoryRepository;
            }

            return result;
        }

        /// <summary>
        /// Only top-level repository items are gathered. Company, Settings and the deleted-items
        /// list are handled separately by the callers.
        /// </summary>
        private IEnumerable<ExternallyReferencedLevel> GetRepositoryItems()
        {
            List<ExternallyReferencedLevel> repositoryItems
                = new List<ExternallyReferencedLevel>();

            repositoryItems.AddRange(
                ScanRepositoryItems(AccessControlLists));
            repositoryItems.AddRange(
                ScanRepositoryItems(Advertisers));
            repositoryItems.AddRange(
                ScanRepositoryItems(Contents));
            repositoryItems.AddRange(
                ScanRepositoryItems(Groups));
            repositoryItems.AddRange(
                ScanRepositoryItems(Templates));
            repositoryItems.AddRange(
                ScanRepositoryItems(TemplateCategories));
            repositoryItems.AddRange(
                ScanRepositoryItems(Apps));
            repositoryItems.AddRange(
                ScanRepositoryItems(AppCategories));
            repositoryItems.AddRange(
                ScanRepositoryItems(Users));

            return repositoryItems;
        }

        /// <summary>
        /// Brings every scheduled occurrence of the container in line with the container's current
        /// child nodes. Scheduled children not present in the container are removed and recorded as
        /// deleted. Container children without a scheduled entry are appended at the end, in node
        /// order.
        /// </summary>
        private void MergeScheduledItems(Content container)
        {
            // Peer content behind removed template-region schedules is deleted only for the first
            // scheduled occurrence. Every later occurrence, and every recursive call, skips it.
            bool topLevelContentGroup = true;

            // Merge
            foreach (ScheduledContent sc in FindScheduledOccurrences(container))
            {
                // Maps each container child id to whether a scheduled entry already matches it. An
                // entry still false after the scan means that child needs scheduling. For example,
                // nodes {A,B,C} against scheduled {A,D} removes D and schedules B and C.
                ConcurrentDictionary<Guid, bool> containerItems = new ConcurrentDictionary<Guid, bool>();
                ConcurrentDictionary<Guid, Content> containerLookup = new ConcurrentDictionary<Guid, Content>();
                foreach (Content content in container.Nodes)
                {
                    containerItems[content.UniqueId] = false; // used below
                    containerLookup[content.UniqueId] = content; // used below
                }

                IList<ScheduledContent> removed = new List<ScheduledContent>();

                foreach (ScheduledContent scheduledContent in sc.ScheduledContents)
                {
                    Guid scheduledContentUniqueId = scheduledContent.ContentUniqueId;
                    if (containerItems.ContainsKey(scheduledContentUniqueId))
                    {
                        containerItems[scheduledContentUniqueId] = true;
                    }
                    else
                    {
                        // untracked items
                        removed.Add(scheduledContent);
                    }
                }

                // Removals are collected first and applied afterwards, because deleting from
                // sc.ScheduledContents while enumerating it would invalidate the enumerator.
                foreach (ScheduledContent scheduledContent in removed)
                {
                    sc.DeleteContent(scheduledContent);
                    AddToDeletedItems(scheduledContent);
                    if (topLevelContentGroup && (scheduledContent is ScheduledFormatTemplateRegion))
                    {
                        Content scheduledContentItem = scheduledContent.Content;
                        if (scheduledContentItem != null)
                        {
                            AddToDeletedItems(scheduledContentItem); // peer TD screens
                        }
                    }
                }

                foreach (Content content in container.Nodes)
                {
                    if (!containerItems[content.UniqueId])
                    {
                        sc.Schedule(this, sc.ScheduledContents.Count(), containerLookup[content.UniqueId]);
                    }
                }

                topLevelContentGroup = false;

                // Merge the folders
                if (container is ContentCategory)
                {
                    foreach (Content content in container.Nodes)
                    {
                        MergeScheduledItems(content);
                    }
                }
            }
        }


        /// <summary>
        /// Handles three moves: category to category, category to root, and root to category. Root
        /// to root does nothing and returns the item. When the target already holds a conflicting
        /// item, the item found at the target is returned instead. In the category-to-category and
        /// root-to-category cases the item has already been removed from its source by then.
        /// </summary>
        private T MoveCategoryItem<T>(T categoryItem, CategoryBase targetCategory, Repository<T> repository) where T : ExternallyReferencedLevel
        {
            T result = categoryItem;
            CategoryBase sourceCategory = categoryItem.Parent as CategoryBase;
            if ((sourceCategory != null) && (targetCategory != null))
            {
                sourceCategory.DeleteItem(categoryItem);
                // try to add to targetCategory, but we might get rejected due to name being taken, which means that the target wins
                if (!targetCategory.AddItemForMove(categoryItem))
                {
                    // Lookup is by the moving item's id. It is null if the conflict came from a
                    // name clash with a different item.
                    result = targetCategory.FindItem(categoryItem.UniqueId) as T;
                }
            }
            else if (sourceCategory != null)
            {
                sourceCategory.DeleteItem(categoryItem);
                if (repository.AddItem(categoryItem))
                {
                    // Parent is cleared only after the repository accepted the item, so a rejected
                    // item keeps its stale parent reference.
                    categoryItem.Parent = null;
                    // Ensure that the item moved to root gets marked changed by all the MarkChanged calls during AddItem
                    // (which only happened conditionally):
                    categoryItem.MarkChangedForMoveToRootLevel();
                }
                else
                {
                    result = repository.Find(categoryItem.UniqueId);
                }
            }
            else if (targetCategory != null)
            {
                repository.DeleteItem(categoryItem);
                // try to add to targetCategory, but we might get rejected due to name being taken, which means that the target wins
                if (!targetCategory.AddItemForMove(categoryItem))
                {
                    result = targetCategory.FindItem(categoryItem.UniqueId) as T;
                }
            }
            return result;
        }

        /// <summary>
        /// Same three-way move as MoveCategoryItem, applied to whole categories. The conflict
        /// lookup searches every descendant category of the target.
        /// </summary>
        private T MoveCategory<T>(T category, CategoryBase targetCategory, Repository<T> repository) where T : CategoryBase
        {
            T result = category;
            CategoryBase sourceCategory = category.Parent as CategoryBase;
            if ((sourceCategory != null) && (targetCategory != null))
            {
                sourceCategory.DeleteCategory(category);
                // try to add to targetCategory, but we might get rejected due to name being taken, which means that the target wins
                if (!targetCategory.AddCategoryForMove(category))
                {
                    result = targetCategory.FindDescendantCategory(category.UniqueId) as T;
                }
            }
            else if (sourceCategory != null)
            {
                sourceCategory.DeleteCategory(category);
                if (repository.AddItem(category))
                {
                    category.Parent = null;
                    // Ensure that the item moved to root gets marked changed by all the MarkChanged calls during AddItem
                    // (which only happened conditionally):
                    category.MarkChangedForMoveToRootLevel();
                }
                else
                {
                    result = repository.Find(category.UniqueId);
                }
            }
            else if (targetCategory != null)
            {
                repository.DeleteItem(category);
                // try to add to targetCategory, but we might get rejected due to name being taken, which means that the target wins
                if (!targetCategory.AddCategoryForMove(category))
                {
                    result = targetCategory.FindDescendantCategory(category.UniqueId) as T;
                }
            }
            return result;
        }

        /// <summary>
        /// When the stored app's parent differs from item.ParentId, the stored app is first moved
        /// to the new parent, and the replacement then happens wherever the app now lives. An
        /// unknown ParentId resolves to null, which moves the app to root.
        /// </summary>
        private bool ReplaceApp(SignApp item)
        {
            bool result = false;
            SignApp app = FindApp(item.UniqueId);
            if (app != null)
            {
                Guid sourceParentId = (app.Parent == null) ? Guid.Empty : app.Parent.UniqueId;
                if (sourceParentId != item.ParentId)
                {
                    // move required to complete rest of replace
                    SignAppCategory newParent = FindAppCategory(item.ParentId);
                    app = MoveCategoryItem(app, newParent, _appRepository);
                }
            }
            // A parented app is replaced inside its category. Otherwise the repository does the
            // replacement, including when no app was found.
            if ((app != null) && (app.Parent != null))
            {
                app.Parent.ReplaceChildLevel(item);
                result = true;
            }
            else
            {
                result = _appRepository.ReplaceItem(item);
            }
            return result;
        }

        /// <summary>
        /// Same move-then-replace flow as ReplaceApp, applied to format templates.
        /// </summary>
        private bool ReplaceTemplate(FormatTemplate item)
        {
            bool result = false;
            FormatTemplate template = FindTemplate(item.UniqueId);
            if (template != null)
            {
                Guid sourceParentId = (template.Parent == null) ? Guid.Empty : template.Parent.UniqueId;
                if (sourceParentId != item.ParentId)
                {
                    // move required to complete rest of replace
                    FormatTemplateCategory newParent = FindTemplateCategory(item.ParentId);
                    template = MoveCategoryItem(template, newParent, _templateRepository);
                }
            }
            if ((template != null) && (template.Parent != null))
            {
                template.Parent.ReplaceChildLevel(item);
                result = true;
            }
            else
            {
                result = _templateRepository.ReplaceItem(item);
            }
            return result;
        }

        /// <summary>
        /// Same move-then-replace flow as ReplaceApp, applied to categories. findCategoryFunction
        /// also searches nested categories.
        /// </summary>
        private bool ReplaceCategory<T>(T item, Func<Guid, T> findCategoryFunction, Repository<T> repository) where T : CategoryBase
        {
            bool result = false;
            T category = findCategoryFunction(item.UniqueId);
            if (category != null)
            {
                Guid sourceParentId = (category.Parent == null) ? Guid.Empty : category.Parent.UniqueId;
                if (sourceParentId != item.ParentId)
                {
                    // move required to complete rest of replace
                    T newParent = findCategoryFunction(item.ParentId);
                    category = MoveCategory(category, newParent, repository);
                }
            }
            if ((category != null) && (category.Parent != null))
            {
                category.Parent.ReplaceChildLevel(item);
                result = true;
            }
            else
            {
                result = repository.ReplaceItem(item);
            }
            return result;
        }
        
        private IEnumerable<T> ScanRepositoryItems<T>(IEnumerable<T> repository)
        {
            foreach(T item in repository)
            {
                yield return item;
            }
        }

        /// <summary>
        /// Toggles change tracking on all items in this data set, including
        /// data, company settings, and deleted items.
        /// </summary>
        /// <param name="enable"></param>
        private void ToggleChangeTracking(bool enable)
        {
            // The data-set flag is set first so that items added later through AddItem inherit the
            // new state.
            ChangeTrackingEnabled = enable;
            foreach (ExternallyReferencedLevel item in GetRepositoryItems())
            {
                item.ChangeTrackingEnabled = enable;
            }
            if (Company != null)
            {
                Company.ChangeTrackingEnabled = enable;
            }
            if (Settings != null)
            {
                Settings.ChangeTrackingEnabled = enable;
            }
        }

        /// <summary>
        /// A failed update is treated as a missing item and re-added as not new, so this always
        /// returns true for a non-null item.
        /// </summary>
        private bool UpdateItem<T>(T item, Repository<T> repository) where T : ExternallyReferencedLevel
        {
            bool success = false;
            if (item != null)
            {
                success = repository.UpdateItem(item);
                // This is because on a save, replaced dirty items don't show up in the working data set,
                // so editors can choose to continue editing deleted items after they have been deleted.  
                // We need to add them back if they are dirty and missing after save.
                if (!success)
                {
                    item.IsNew = false;
                    repository.AddItem(item);
                    success = true;
                }
            }
            return success;
        }

        private Repository<AccessControlList> _aclRepository = new Repository<AccessControlList>();
        private Repository<Advertiser> _advertiserRepository = new Repository<Advertiser>();
        private Repository<Content> _contentRepository = new Repository<Content>();
        private DatabaseSettings _databaseSettings = new DatabaseSettings { UniqueId = DatabaseSettings.GlobalUniqueId };
        private List<ExternallyReferencedLevel> _deletedItems = new List<ExternallyReferencedLevel>();
        private Repository<Group> _groupRepository = new Repository<Group>();
        private ScheduledContentReferences _scheduledContentReferences =
            new ScheduledContentReferences();
        private Repository<FormatTemplate> _templateRepository = new Repository<FormatTemplate>();
        private Repository<FormatTemplateCategory> _templateCategoryRepository = new Repository<FormatTemplateCategory>();
        private Repository<SignAppCategory> _appCategoryRepository = new Repository<SignAppCategory>();
        private Repository<SignApp> _appRepository = new Repository<SignApp>();
        private Repository<User> _userRepository = new Repository<User>();
        private IDictionary<Guid, Guid> _movedChannels = new ConcurrentDictionary<Guid, Guid>();
    }
}
