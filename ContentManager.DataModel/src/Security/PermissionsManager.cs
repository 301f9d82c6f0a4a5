using ContentManager.DataModel.Apps;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.DataModel.Security
{
    /// <summary>
    /// Collection of methods for determining if the supplied User (should have) permission
    /// to do the specified operation.
    /// </summary>
    public static class PermissionsManager
    {
        /// <summary>
        /// determine subject has permission for the given entity and operation
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="entity"></param>
        /// <param name="operation"></param>
        /// <returns></returns>
        static private OperationAccess Access(Subject subject, ExternallyReferencedLevel entity, Operation operation, IDataLookupHelper dataHelper)
        {
            // Reads only the entity's own stored ACL with no inheritance. None means the ACL is
            // missing or has no entry that decides this subject and operation.
            OperationAccess opAccess = OperationAccess.None;
            var theAcl = dataHelper.FindAclForLevel(entity);

            if (theAcl != null)
            {
                opAccess = theAcl.Access(subject, operation, dataHelper);
            }
            return opAccess;
        }
        /// <summary>
        /// Unlike Access, this evaluates the merged effective ACL, so entries inherited from
        /// parents, and for repository items from the company, count here.
        /// </summary>
        static private OperationAccess AccessUsingEffectiveAccessControlList(Subject subject, ExternallyReferencedLevel entity, Operation operation, IDataLookupHelper dataHelper)
        {
            OperationAccess opAccess = OperationAccess.None;
            AccessControlList theAcl = EffectiveAccessControlList(entity, dataHelper);

            if (theAcl != null)
            {
                opAccess = theAcl.Access(subject, operation, dataHelper);
            }
            return opAccess;
        }

        /// <summary>
        /// The nearest-access chain runs from scheduled category through scheduled region,
        /// scheduled template, playlist, channel or location, and ends at the company. Each step
        /// moves up only when the current item's own ACL gives None.
        /// </summary>
        static private OperationAccess NearestAccessForScheduledCategory(Subject subject, ScheduledCategory schCategory, Operation operation, IDataLookupHelper dataHelper)
        {
            OperationAccess opAccess = Access(subject, schCategory.Content, operation, dataHelper);
            if (opAccess == OperationAccess.None)
            {
                ILevel parent = schCategory.Parent;
                // Any parent that is not a ScheduledCategory is cast to
                // ScheduledFormatTemplateRegion, so a scheduled category must sit under another
                // category or under a region; any other parent throws.
                if (parent is ScheduledCategory)
                {
                    opAccess = NearestAccessForScheduledCategory(subject, (ScheduledCategory)parent, operation, dataHelper);
                }
                else
                {
                    opAccess = NearestAccessForScheduledRegion(subject, (ScheduledFormatTemplateRegion)parent, operation, dataHelper);
                }
            }
            return opAccess;
        }

        static private OperationAccess NearestAccessForScheduledRegion(Subject subject, ScheduledFormatTemplateRegion scheduledRegion, Operation operation, IDataLookupHelper dataHelper)
        {
            OperationAccess opAccess = Access(subject, scheduledRegion.Region, operation, dataHelper);
            if (opAccess == OperationAccess.None)
            {
                var template = scheduledRegion.FindParentTemplate();
                opAccess = NearestAccessForScheduledFormatTemplate(subject, template, operation, dataHelper);
            }
            return opAccess;
        }

        static private OperationAccess NearestAccessForScheduledFormatTemplate(Subject subject, ScheduledFormatTemplate scheduledTemplate, Operation operation, IDataLookupHelper dataHelper)
        {
            OperationAccess opAccess = Access(subject, scheduledTemplate.Template, operation, dataHelper);
            if (opAccess == OperationAccess.None)
            {
                opAccess = NearestAccessForPlaylist(subject, scheduledTemplate.FindParentPlaylist(), operation, dataHelper);
            }
            return opAccess;
        }
        static private OperationAccess NearestAccessForPlaylist(Subject subject, Playlist playlist, Operation operation, IDataLookupHelper dataHelper)
        {
            OperationAccess opAccess = Access(subject, playlist, operation, dataHelper);
            if (opAccess == OperationAccess.None)
            {
                // A playlist not under a channel is resolved through its own Location rather than
                // its Parent.
                if (playlist.Parent is Channel)
                {
                    opAccess = NearestAccessForChannel(subject, (Channel)playlist.Parent, operation, dataHelper);
                }
                else
                {
                    opAccess = NearestAccessForLocation(subject, playlist.Location, operation, dataHelper);
                }
            }
            return opAccess;
        }
        static private OperationAccess NearestAccessForChannel(Subject subject, Channel channel, Operation operation, IDataLookupHelper dataHelper)
        {
            OperationAccess opAccess = Access(subject, channel, operation, dataHelper);
            if (opAccess == OperationAccess.None)
            {
                // A channel whose parent is not a Location stops here with None, with no fallback
                // to the company.
                if (channel.Parent is Location)
                {
                    opAccess = NearestAccessForLocation(subject, (Location)channel.Parent, operation, dataHelper);
                }
            }
            return opAccess;
        }
        /// <summary>
        /// Climbs ParentLocation until some location gives an Allow or Deny, then falls back to the
        /// company. Only a None result keeps the search going, so an explicit Deny on a nearer
        /// location stops it.
        /// </summary>
        static private OperationAccess NearestAccessForLocation(Subject subject, Location location, Operation operation, IDataLookupHelper dataHelper)
        {
            OperationAccess opAccess = OperationAccess.None;

            // The do-while always checks the starting location once. A null location would throw
            // here rather than fall back to the company.
            do
            {
                opAccess = Access(subject, location, operation, dataHelper);
                if (opAccess == OperationAccess.None)
                {
                    location = location.ParentLocation;
                }
            } while (opAccess == OperationAccess.None && location != null);

            if (opAccess == OperationAccess.None)
            {

                // Reached only when no location in the chain had a decision. The company then
                // decides, and the result stays None if it has no ACL either.
                opAccess = Access(subject, dataHelper.Company, operation, dataHelper);
            }
            return opAccess;
        }

        public static bool CanCreateApp(Subject subject, SignAppCategory parent, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            // A null parent category means the item sits at the root, so the company's effective
            // ACL decides.
            var extCategory = parent ?? (ExternallyReferencedLevel)dataHelper.Company;
            var opAccess = AccessUsingEffectiveAccessControlList(subject, extCategory, Operation.CompanyCreateApp, dataHelper);
            return OperationAccess.Allow.Equals(opAccess);
        }
        public static bool CanDeleteApps(Subject subject, SignAppCategory parent, IDataLookupHelper dataHelper)
        {
            return CanCreateApp(subject, parent, dataHelper);
        }
        public static bool CanCreateFormatTemplate(Subject subject, FormatTemplateCategory parent, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            var extCategory = parent ?? (ExternallyReferencedLevel)dataHelper.Company;
            var opAccess = AccessUsingEffectiveAccessControlList(subject, extCategory, Operation.CompanyCreateFormatTemplate, dataHelper);
            return OperationAccess.Allow.Equals(opAccess);
        }
        public static bool CanDeleteFormatTemplate(Subject subject, FormatTemplateCategory parent, IDataLookupHelper dataHelper)
        {
            return CanCreateFormatTemplate(subject, parent, dataHelper);
        }
        public static bool CanCreateContent(Subject subject, ContentCategory parent, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            var extCategory = parent ?? (ExternallyReferencedLevel)dataHelper.Company;
            var opAccess = AccessUsingEffectiveAccessControlList(subject, extCategory, Operation.CompanyCreateContent, dataHelper);
            return OperationAccess.Allow.Equals(opAccess);
        }
        public static bool CanCreateContentCategory(Subject subject, ContentCategory parent, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            var extCategory = parent ?? (ExternallyReferencedLevel)dataHelper.Company;
            var opAccess = AccessUsingEffectiveAccessControlList(subject, extCategory, Operation.LevelCreateContentCategory, dataHelper);
            return OperationAccess.Allow.Equals(opAccess);
        }
        public static bool CanCreateAppCategory(Subject subject, SignAppCategory parent, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            var extCategory = parent ?? (ExternallyReferencedLevel)dataHelper.Company;
            var opAccess = AccessUsingEffectiveAccessControlList(subject, extCategory, Operation.LevelCreateAppCategory, dataHelper);
            return OperationAccess.Allow.Equals(opAccess);
        }
        public static bool CanDeleteAppCategory(Subject subject, SignAppCategory parent, IDataLookupHelper dataHelper)
        {
            return CanCreateAppCategory(subject, parent, dataHelper);
        }
        public static bool CanCreateTemplateCategory(Subject subject, FormatTemplateCategory parent, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            var extCategory = parent ?? (ExternallyReferencedLevel)dataHelper.Company;
            var opAccess = AccessUsingEffectiveAccessControlList(subject, extCategory, Operation.LevelCreateTemplateCategory, dataHelper);
            return OperationAccess.Allow.Equals(opAccess);
        }
        public static bool CanDeleteTemplateCategory(Subject subject, FormatTemplateCategory parent, IDataLookupHelper dataHelper)
        {
            return CanCreateTemplateCategory(subject, parent, dataHelper);
        }
        public static bool CanDeleteContent(Subject subject, ContentCategory parent, IDataLookupHelper dataHelper)
        {
            return CanCreateContent(subject, parent, dataHelper);
        }
        public static bool CanDeleteContentCategory(Subject subject, ContentCategory parent, IDataLookupHelper dataHelper)
        {
            return CanCreateContentCategory(subject, parent, dataHelper);
        }

		/// <summary>
		/// does subject have permission to create location under given parent
		/// </summary>
		/// <param name="subject"></param>
		/// <param name="parent"></param>
		/// <param name="dataHelper"></param>
		/// <returns></returns>
		public static bool CanCreateLocation(Subject subject, ILevel parent, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            bool result = false;

            Company company = dataHelper.Company;
            // Uses reference equality with the company, so only the company's own ACL is consulted
            // and no nearest-location search is done. Any parent that is neither the company nor a
            // Location gives false.
            if (parent == company)
            {
                result = (OperationAccess.Allow.Equals(Access(subject, company, Operation.LevelCreateLocation, dataHelper)));
            }
            else if (parent is Location)
            {
                result = (OperationAccess.Allow.Equals(NearestAccessForLocation(subject, (Location)parent, Operation.LevelCreateLocation, dataHelper)));
            }
            return result;
        }

        /// <summary>
        /// does the subject have permission to delete this location
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="parent"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanDeleteLocation(Subject subject, ILevel parent, IDataLookupHelper dataHelper)
        {
            return CanCreateLocation(subject, parent, dataHelper);
        }
        /// <summary>
        /// permission to create a player within the given location
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="location"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanCreatePlayer(Subject subject, Location location, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;
            return (OperationAccess.Allow.Equals(NearestAccessForLocation(subject, location, Operation.LevelCreatePlayer, dataHelper)));
        }
        /// <summary>
        /// permission to delete the specified player/location
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="location"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanDeletePlayer(Subject subject, Location location, IDataLookupHelper dataHelper)
        {
            return CanCreatePlayer(subject, location, dataHelper);
        }

		/// <summary>
		/// does the subject have permission to view the given app
		/// </summary>
		/// <param name="subject"></param>
		/// <param name="app"></param>
		/// <param name="dataHelper"></param>
		/// <returns></returns>
		static private bool CanViewApp(Subject subject, SignApp app, IDataLookupHelper dataHelper)
        {
            // This check has no administrator shortcut. An administrator reaches it only after
            // CanViewLevel has already returned true.
            return (CanEditAppProperties(subject, app, dataHelper)
                || CanScheduleApp(subject, app, dataHelper));
        }
        /// <summary>
        /// does the subject have permission to view the given template
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="template"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        static private bool CanViewTemplate(Subject subject, FormatTemplate template, IDataLookupHelper dataHelper)
        {
            return (CanEditFormatTemplateProperties(subject, template, dataHelper)
                || CanScheduleFormatTemplate(subject, template, dataHelper)
                || CanAddFormatTemplateRegion(subject, template, dataHelper)
                || CanScheduleContent(subject, template, dataHelper));
        }

        /// <summary>
        /// does the subject have permission to view the given content
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="content"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        static public bool CanViewContent(Subject subject, Content content, IDataLookupHelper dataHelper)
        {
            // because you can manage workflow for content that you cannot EditContentProperties, CanSchedule, or CreateContent for
            // we carve a new exception into the CanViewContent model for when workflow is enabled.
            if (dataHelper.IsAdministrator || CanApprove(subject, dataHelper) || CanSelfApprove(subject, dataHelper) || CanEditContentProperties(subject, content, dataHelper)
                || CanScheduleContent(subject, content, dataHelper))
            {
                return true;
            }
            else if (content is ContentCategory)
            {
                return (CanCreateContentCategory(subject, (ContentCategory)content, dataHelper) || CanCreateContent(subject, (ContentCategory)content, dataHelper));
            }
            else
            {
                // For a non-category item, create rights on its parent category count as view
                // rights. The as-cast turns any other parent into null, which means the company.
                return CanCreateContent(subject, content.Parent as ContentCategory, dataHelper);
            }
        }

        /// <summary>
        /// does the subject have permission to view the app category
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="category"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        static public bool CanViewAppCategory(Subject subject, SignAppCategory category, IDataLookupHelper dataHelper)
        {
            return dataHelper.IsAdministrator
                || CanEditAppCategoryProperties(subject, category, dataHelper)
                || CanCreateAppCategory(subject, category, dataHelper)
                || CanCreateApp(subject, category, dataHelper);
        }

        /// <summary>
        /// does the subject have permission to view the template category
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="category"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        static public bool CanViewTemplateCategory(Subject subject, FormatTemplateCategory category, IDataLookupHelper dataHelper)
        {
            return dataHelper.IsAdministrator
                || CanEditTemplateCategoryProperties(subject, category, dataHelper)
                || CanCreateTemplateCategory(subject, category, dataHelper)
                || CanCreateFormatTemplate(subject, category, dataHelper);
        }

        /// <summary>
        /// does subject have permission to view given level
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="level"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        static public bool CanViewLevel(Subject subject, ILevel level, IDataLookupHelper dataHelper)
        {
            // the user _could_ view the level if he is admin or one of the following
            // 		can view the level or if he can view any of its content (because we 
            //		need the info for scheduling content into it, even if logically he is 
            //		not trusted to view the location).
            //		if we are viewing the scheduled content, assess the 'parent' location
            bool result = (dataHelper.IsAdministrator
                           || CanCreateLocation(subject, level, dataHelper)
                           || CanEditLevelProperties(subject, level, dataHelper)
                           || CanDeploy(subject, level, dataHelper)
                           || ((level is Location) && CanViewLocation(subject, level as Location, dataHelper))
                           || ((level is Channel) && CanViewChannel(subject, level as Channel, dataHelper))
                           || ((level is Playlist) && CanViewPlaylist(subject, level as Playlist, dataHelper))
                           || ((level is SignApp) && CanViewApp(subject, level as SignApp, dataHelper))
                           || ((level is FormatTemplate) && CanViewTemplate(subject, level as FormatTemplate, dataHelper))
                           || ((level is Content) && CanViewContent(subject, level as Content, dataHelper))
                           || ((level is FormatTemplateCategory) && CanViewTemplateCategory(subject, level as FormatTemplateCategory, dataHelper))
                           || ((level is SignAppCategory) && CanViewAppCategory(subject, level as SignAppCategory, dataHelper)));
            // Scheduled content with no other grant is judged by its nearest Location ancestor.
            if (!result && (level is ScheduledContent))
            {
                result = CanViewLevel(subject, level.FindFirstAncestor<Location>(), dataHelper);
            }
            // A location or category stays visible when any descendant is viewable, so the path
            // down to a granted child can be shown. The recursion visits the whole subtree in the
            // worst case and stops at the first viewable child.
            if (!result && ((level is Location) || (level is CategoryBase)))
            {
                // for location or a category, if he cannot view the location/category, does he
                // perhaps have view privs for any of the locations/categories we have?
                foreach (ILevel childLevel in level.Nodes)
                {
                    // The break after the first success means later children are never checked
                    // once one grants view.
                    result |= CanViewLevel(subject, childLevel, dataHelper);
                    if (result)
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// permission to view the location
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="location"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        static private bool CanViewLocation(Subject subject, Location location, IDataLookupHelper dataHelper)
        {
            // The company is always viewable, so the root of the location tree can be shown to
            // every user.
            return ((location is Company)
                    || CanCreateLocation(subject, location, dataHelper)
                    || CanCreatePlayer(subject, location, dataHelper)
                    || CanDeploy(subject, location, dataHelper)
                    || CanScheduleFormatTemplates(subject, location, dataHelper)
                    || CanScheduleContent(subject, location, dataHelper)
                    || CanScheduleApps(subject, location, dataHelper));
        }

        /// <summary>
        /// permission to view the channel
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="channel"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanViewChannel(Subject subject, Channel channel, IDataLookupHelper dataHelper)
        {
            return (CanDeploy(subject, channel, dataHelper)
                    || CanScheduleFormatTemplates(subject, channel, dataHelper)
                    || CanScheduleContent(subject, channel, dataHelper)
                    || CanScheduleApps(subject, channel, dataHelper)
                    || CanDeletePlayer(subject, channel.Location, dataHelper));
        }
        /// <summary>
        /// permission to view the playlist
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="playlist"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanViewPlaylist(Subject subject, Playlist playlist, IDataLookupHelper dataHelper)
        {
            return (CanScheduleFormatTemplates(subject, playlist, dataHelper)
                    || CanScheduleContent(subject, playlist, dataHelper)
                    || CanScheduleApps(subject, playlist, dataHelper)
                    || CanDeletePlayer(subject, playlist.Location, dataHelper));
        }

		/// <summary>
		/// permission to edit the given level
		/// </summary>
		/// <param name="subject"></param>
		/// <param name="level"></param>
		/// <param name="dataHelper"></param>
		/// <returns></returns>
		static public bool CanEditLevelProperties(Subject subject, ILevel level, IDataLookupHelper dataHelper)
        {
            // Administrators are allowed regardless of level type. Level types not listed below
            // stay false.
            var result = dataHelper.IsAdministrator;
            if (!result)
            {
                Company company = dataHelper.Company;
                if (level == company)
                {
                    result = (OperationAccess.Allow.Equals(Access(subject, company, Operation.LevelEditProperties, dataHelper)));
                }
                else if (level is Location)
                {
                    result = (OperationAccess.Allow.Equals(NearestAccessForLocation(subject, (Location)level, Operation.LevelEditProperties, dataHelper)));
                }
                else if (level is Channel)
                {
                    result = (OperationAccess.Allow.Equals(NearestAccessForChannel(subject, (Channel)level, Operation.LevelEditProperties, dataHelper)));
                }
                else if (level is Playlist)
                {
                    result = (OperationAccess.Allow.Equals(NearestAccessForPlaylist(subject, (Playlist)level, Operation.LevelEditProperties, dataHelper)));
                }
                else if (level is FormatTemplateRegion)
                {
                    result = CanEditFormatTemplateRegionProperties(subject, (FormatTemplateRegion)level, dataHelper);
                }
                else if (level is FormatTemplate)
                {
                    result = CanEditFormatTemplateProperties(subject, (FormatTemplate)level, dataHelper);
                }
                else if (level is FormatTemplateCategory)
                {
                    result = CanEditTemplateCategoryProperties(subject, (FormatTemplateCategory)level, dataHelper);
                }
                else if (level is Content)
                {
                    result = CanEditContentProperties(subject, (Content)level, dataHelper);
                }
                else if (level is SignAppCategory)
                {
                    result = CanEditAppCategoryProperties(subject, (SignAppCategory)level, dataHelper);
                }
            }
            return result;
        }

        /// <summary>
        /// permission to edit app properties
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="app"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        static public bool CanEditAppProperties(Subject subject, SignApp app, IDataLookupHelper dataHelper)
        {
            // This check has no administrator shortcut, so an administrator needs an Allow in the
            // app's effective ACL.
            var opAccess = AccessUsingEffectiveAccessControlList(subject, app, Operation.AppEditProperties, dataHelper);
            return OperationAccess.Allow.Equals(opAccess);
        }
        /// <summary>
        /// permission to edit app category properties
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="category"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        static public bool CanEditAppCategoryProperties(Subject subject, SignAppCategory category, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            // App categories are checked with the AppEditProperties operation rather than a
            // category-specific one.
            var opAccess = AccessUsingEffectiveAccessControlList(subject, category, Operation.AppEditProperties, dataHelper);
            return OperationAccess.Allow.Equals(opAccess);
        }
        /// <summary>
        /// permission to edit template category properties
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="category"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        static public bool CanEditTemplateCategoryProperties(Subject subject, FormatTemplateCategory category, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            // Template categories reuse the FormatTemplateEditProperties operation.
            var opAccess = AccessUsingEffectiveAccessControlList(subject, category, Operation.FormatTemplateEditProperties, dataHelper);
            return OperationAccess.Allow.Equals(opAccess);
        }
        /// <summary>
        /// permission to edit the format template properties
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="template"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        static public bool CanEditFormatTemplateProperties(Subject subject, FormatTemplate template, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            var opAccess = AccessUsingEffectiveAccessControlList(subject, template, Operation.FormatTemplateEditProperties, dataHelper);
            return OperationAccess.Allow.Equals(opAccess);
        }
        /// <summary>
        /// permission to add a region to the supplied format template
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="template"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        static public bool CanAddFormatTemplateRegion(Subject subject, FormatTemplate template, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            var opAccess = AccessUsingEffectiveAccessControlList(subject, template, Operation.FormatTemplateAddRegion, dataHelper);
            return OperationAccess.Allow.Equals(opAccess);
        }
        /// <summary>
        /// permission to remove the supplied region
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="template"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        static public bool CanRemoveFormatTemplateRegion(Subject subject, FormatTemplate template, IDataLookupHelper dataHelper)
        {
            return CanAddFormatTemplateRegion(subject, template, dataHelper);
        }
        /// <summary>
        /// permission to schedule the supplied region
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="templateRegion"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        static public bool CanScheduleFormatTemplateRegion(Subject subject, FormatTemplateRegion templateRegion, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            var opAccess = AccessUsingEffectiveAccessControlList(subject, templateRegion, Operation.FormatTemplateRegionSchedule, dataHelper);
            return OperationAccess.Allow.Equals(opAccess);
        }
        /// <summary>
        /// permission to schedule the specified app
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="app"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        static public bool CanScheduleApp(Subject subject, SignApp app, IDataLookupHelper dataHelper)
        {
            var opAccess = AccessUsingEffectiveAccessControlList(subject, app, Operation.AppSchedule, dataHelper);
            return OperationAccess.Allow.Equals(opAccess);
        }
        /// <summary>
        /// permission to schedule the specified format template
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="template"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        static public bool CanScheduleFormatTemplate(Subject subject, FormatTemplate template, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            var opAccess = AccessUsingEffectiveAccessControlList(subject, template, Operation.FormatTemplateSchedule, dataHelper);
            return OperationAccess.Allow.Equals(opAccess);
        }
        /// <summary>
        /// does the current user have permission to schedule the specified format template to the specified location(and sub levels)
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="template"></param>
        /// <param name="dataHelper"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        public static bool CanScheduleFormatTemplate(Subject subject, FormatTemplate template, Location location, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            // Both the location-level scheduling right and the template's own schedule right are
            // required.
            if (!CanScheduleFormatTemplates(subject, location, dataHelper))
                return false;

            var opAccess = AccessUsingEffectiveAccessControlList(subject, template, Operation.FormatTemplateSchedule, dataHelper);

            return OperationAccess.Allow.Equals(opAccess);
        }
        /// <summary>
        /// permission to schedule format templates on location hierarchy beneath/including this location
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="location"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanScheduleFormatTemplates(Subject subject, Location location, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            return (OperationAccess.Allow.Equals(NearestAccessForLocation(subject, location, Operation.LevelScheduleFormatTemplate, dataHelper)));
        }
        /// <summary>
        /// permission to subscribe to the given channel
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="channel"></param>
        /// <param name="machineOrPlaylist"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanSubscribe(Subject subject, Channel channel, ILevel machineOrPlaylist, IDataLookupHelper dataHelper)
        {
            bool result = false;
            if (machineOrPlaylist is Machine)
            {
                Machine machine = (Machine)machineOrPlaylist;
                // The machine and playlist branches pass dataHelper.User, not the supplied
                // subject, into the overloads they call.
                result = CanSubscribe(dataHelper.User, channel, machine, dataHelper);
            }
            else if (machineOrPlaylist is Playlist)
            {
                Playlist playlist = (Playlist)machineOrPlaylist;
                // A playlist is judged through the location it belongs to.
                result = CanSubscribe(dataHelper.User, channel, playlist.Location, dataHelper);
            }
            return result;
        }
        /// <summary>
        /// does user have permission to subscribe a machine to a channel
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="channel"></param>
        /// <param name="machine"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanSubscribe(Subject subject, Channel channel, Machine machine, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            // The machine is cast to ExternallyReferencedLevel to reach the player overload, which
            // treats anything that is not a Playlist as a Channel.
            if (!CanScheduleFormatTemplates(subject, (ExternallyReferencedLevel)machine, dataHelper))
                return false;

            var opAccess = Access(subject, channel, Operation.LevelScheduleFormatTemplate, dataHelper);

            // Here the channel only needs not to deny. None is enough because the right on the
            // target location or player was already required, and only the channel's own ACL is
            // read.
            return !(OperationAccess.Deny.Equals(opAccess));
        }
        /// <summary>
        /// does user have permission to subscribe a playlist to a channel
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="channel"></param>
        /// <param name="location"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanSubscribe(Subject subject, Channel channel, Location location, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            if (!CanScheduleFormatTemplates(subject, location, dataHelper))
                return false;

            var opAccess = Access(subject, channel, Operation.LevelScheduleFormatTemplate, dataHelper);

            return !(OperationAccess.Deny.Equals(opAccess));
        }
        /// <summary>
        /// permission to schedule content beneath supplied node in hierarchy
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="location"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanScheduleContent(Subject subject, Location location, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            return (OperationAccess.Allow.Equals(
                    NearestAccessForLocation(subject, location, Operation.LevelScheduleContent, dataHelper)));
        }
        /// <summary>
        /// permission to schedule content beneath supplied node in hierarchy
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="channel"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanScheduleContent(Subject subject, Channel channel, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            return (OperationAccess.Allow.Equals(NearestAccessForChannel(subject, channel, Operation.LevelScheduleContent, dataHelper)));
        }
        /// <summary>
        /// permission to schedule content beneath supplied node in hierarchy
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="playlist"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanScheduleContent(Subject subject, Playlist playlist, IDataLookupHelper dataHelper)
        {
            // This overload has no administrator shortcut, so the answer comes only from the
            // nearest-access walk.
            return (OperationAccess.Allow.Equals(NearestAccessForPlaylist(subject, playlist, Operation.LevelScheduleContent, dataHelper)));
        }
        /// <summary>
        /// permission to remove the template from the schedule
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="template"></param>
        /// <param name="location"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanUnscheduleFormatTemplate(Subject subject, FormatTemplate template, Location location, IDataLookupHelper dataHelper)
        {
            return CanScheduleFormatTemplate(subject, template, location, dataHelper);
        }
        /// <summary>
        /// 	permission to remove the app from the schedule
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="app"></param>
        /// <param name="playlist"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanUnscheduleApp(Subject subject, SignApp app, Playlist playlist, IDataLookupHelper dataHelper)
        {
            return CanScheduleApp(subject, app, playlist, dataHelper);
        }
        /// <summary>
        /// permission to schedule the supplied app to the channel
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="app"></param>
        /// <param name="channel"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanScheduleApp(Subject subject, SignApp app, Channel channel, IDataLookupHelper dataHelper)
        {
            // schedule apps privileges should also subsume the privilege to schedule apps to channels
            if (!CanScheduleApps(subject, channel, dataHelper))
                return false;
            var opAccess = AccessUsingEffectiveAccessControlList(subject, app, Operation.AppSchedule, dataHelper);
            return OperationAccess.Allow.Equals(opAccess);
        }
        /// <summary>
        /// permission to schedule the supplied template to the specified channel
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="template"></param>
        /// <param name="channel"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanScheduleFormatTemplate(Subject subject, FormatTemplate template, Channel channel, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            if (!CanScheduleFormatTemplates(subject, channel, dataHelper))
                return false;
            var opAccess = AccessUsingEffectiveAccessControlList(subject, template, Operation.FormatTemplateSchedule, dataHelper);
            return OperationAccess.Allow.Equals(opAccess);
        }
        /// <summary>
        /// permission to schedule the supplied app to the playlist
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="app"></param>
        /// <param name="playlist"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanScheduleApp(Subject subject, SignApp app, Playlist playlist, IDataLookupHelper dataHelper)
        {
            // schedule app privileges should also subsume the privilege to schedule apps to playlists
            if ((!CanScheduleApps(subject, playlist, dataHelper)))
                return false;
            var opAccess = AccessUsingEffectiveAccessControlList(subject, app, Operation.AppSchedule, dataHelper);
            return OperationAccess.Allow.Equals(opAccess);
        }
        /// <summary>
        /// permission to schedule the supplied template to the specified playlist
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="template"></param>
        /// <param name="playlist"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanScheduleFormatTemplate(Subject subject, FormatTemplate template, Playlist playlist, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            if (!CanScheduleFormatTemplates(subject, playlist, dataHelper))
                return false;

            var opAccess = AccessUsingEffectiveAccessControlList(subject, template, Operation.FormatTemplateSchedule, dataHelper);
            return OperationAccess.Allow.Equals(opAccess);
        }
        /// <summary>
        /// permission to schedule apps beneath the given player
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="player"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanScheduleApps(Subject subject, ExternallyReferencedLevel player, IDataLookupHelper dataHelper)
        {
            // Any player that is not a Playlist is cast to Channel, so passing some other level
            // type throws.
            var access = (player is Playlist) ? NearestAccessForPlaylist(subject, (Playlist)player, Operation.LevelScheduleApp, dataHelper) : NearestAccessForChannel(subject, (Channel)player, Operation.LevelScheduleApp, dataHelper);
            return OperationAccess.Allow.Equals(access);
        }
        /// <summary>
        /// permission to schedule apps beneath the given location
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="location"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanScheduleApps(Subject subject, Location location, IDataLookupHelper dataHelper)
        {
            // This has no administrator shortcut, unlike the format-template counterpart.
            return OperationAccess.Allow.Equals(NearestAccessForLocation(subject, location, Operation.LevelScheduleApp, dataHelper));
        }
        /// <summary>
        /// permission to schedule format templates beneath the given player
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="player"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanScheduleFormatTemplates(Subject subject, ExternallyReferencedLevel player, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;


            var access = (player is Playlist) ? NearestAccessForPlaylist(subject, (Playlist)player, Operation.LevelScheduleFormatTemplate, dataHelper) : NearestAccessForChannel(subject, (Channel)player, Operation.LevelScheduleFormatTemplate, dataHelper);
            return OperationAccess.Allow.Equals(access);
        }
        /// <summary>
        /// permission to remove the supplied template from the playlist
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="template"></param>
        /// <param name="playlist"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanUnscheduleFormatTemplate(Subject subject, FormatTemplate template, Playlist playlist, IDataLookupHelper dataHelper)
        {
            return (dataHelper.IsAdministrator) ? true : CanScheduleFormatTemplate(subject, template, playlist, dataHelper);
        }
        /// <summary>
        /// permission to remove the supplied template from the channel
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="template"></param>
        /// <param name="channel"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanUnscheduleFormatTemplate(Subject subject, FormatTemplate template, Channel channel, IDataLookupHelper dataHelper)
        {
            return (dataHelper.IsAdministrator) ? true : CanScheduleFormatTemplate(subject, template, channel, dataHelper);
        }
        /// <summary>
        /// permission to schedule the supplied app to channel or playlist
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="app"></param>
        /// <param name="level"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanScheduleApp(Subject subject, SignApp app, ILevel level, IDataLookupHelper dataHelper)
        {
            bool result = false;
            if (level is Channel)
            {
                Channel channel = (Channel)level;
                // The channel branch passes dataHelper.User instead of subject, while the other
                // branches use subject.
                result = CanScheduleApp(dataHelper.User, app, channel, dataHelper);
            }
            else if (level is Playlist)
            {
                Playlist playlist = (Playlist)level;
                return CanScheduleApp(subject, app, playlist, dataHelper);
            }
            else if (level is ScheduledContent)
            {
                // For scheduled content, the decision comes from the region that contains it. It
                // stays false when there is no such region.
                var containingRegion = ((ScheduledContent)level).FindParentRegion();
                if (containingRegion != null)
                {
                    return CanScheduleApp(subject, containingRegion, dataHelper);
                }
            }
            return result;
        }
        /// <summary>
        /// permission to schedule the supplied format template to channel or playlist
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="template"></param>
        /// <param name="channelOrPlaylist"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanScheduleFormatTemplate(Subject subject, FormatTemplate template, ILevel channelOrPlaylist, IDataLookupHelper dataHelper)
        {
            bool result = false;
            if (channelOrPlaylist is Channel)
            {
                Channel channel = (Channel)channelOrPlaylist;
                // The channel branch uses dataHelper.User rather than subject.
                result = CanScheduleFormatTemplate(dataHelper.User, template, channel, dataHelper);
            }
            else if (channelOrPlaylist is Playlist)
            {
                Playlist playlist = (Playlist)channelOrPlaylist;
                return CanScheduleFormatTemplate(subject, template, playlist, dataHelper);
            }
            return result;
        }
        /// <summary>
        /// permission to edit the content mediaProperties
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="content"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanEditContentProperties(Subject subject, Content content, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            bool result = false;
            // Apps and content categories are sent to their own rules before the general
            // content-properties check.
            if (content is SignApp)
            {
                result = CanEditAppProperties(subject, (SignApp)content, dataHelper);
            }
            else if (content is ContentCategory)
            {
                result = CanEditContentCategoryProperties(subject, (ContentCategory)content, dataHelper);
            }
            else
            {
                var opAccess = AccessUsingEffectiveAccessControlList(subject, content, Operation.ContentEditProperties, dataHelper);
                result = OperationAccess.Allow.Equals(opAccess);
            }
            return result;
        }
        /// <summary>
        /// permission to edit the content category
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="category"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanEditContentCategoryProperties(Subject subject, ContentCategory category, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            var opAccess = AccessUsingEffectiveAccessControlList(subject, category, Operation.ContentEditProperties, dataHelper);
            return OperationAccess.Allow.Equals(opAccess);
        }
        /// <summary>
        /// permission to schedule the specified content into the specified scheduled container
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="content"></param>
        /// <param name="schContainer"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanScheduleContent(Subject subject, Content content, ScheduledContent schContainer, IDataLookupHelper dataHelper)
        {
            if (content is SignApp)
            {
                // Scheduling an app needs app rights both on the target container and on the app
                // itself. Other content needs content rights on both.
                return dataHelper.IsAdministrator
                    || (CanScheduleApp(subject, schContainer, dataHelper) && CanScheduleApp(subject, (SignApp)content, dataHelper));
            }
            return dataHelper.IsAdministrator
                || (CanScheduleContent(subject, schContainer, dataHelper) && CanScheduleContent(subject, content, dataHelper));
        }

        /// <summary>
        /// permission to schedule the specified content; for a category every contained item must be schedulable too
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="content"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanScheduleContent(Subject subject, Content content, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            bool result = false;
            if (content is SignApp)
            {
                // Apps are judged by the app schedule right alone, so categories and contained
                // items are not examined for them.
                return CanScheduleApp(subject, (SignApp)content, dataHelper);
            }
            var opAccess = AccessUsingEffectiveAccessControlList(subject, content, Operation.ContentSchedule, dataHelper);
            result = OperationAccess.Allow.Equals(opAccess);
            // A category counts as schedulable only when every contained item is. A child id with
            // no content found makes the whole category fail. An empty category passes on its own
            // right.
            if (result && (content is ContentCategory))
            {
                foreach (Guid childId in content.Contents.Values)
                {
                    Content child = dataHelper.FindContent(childId);
                    // This recurses into nested categories, so the check walks the whole subtree.
                    // One failure stops it.
                    result = (child != null) && CanScheduleContent(subject, child, dataHelper);
                    if (!result)
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// permission to schedule the specified content from within the given category
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="content"></param>
        /// <param name="category"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanScheduleContent(Subject subject, Content content, ContentCategory category, IDataLookupHelper dataHelper)
        {
            bool result = false;
            // Direct children use the normal content rule. Otherwise the item's own direct ACL is
            // tried first, then the category's schedule right as a fallback.
            if (content.Parent == category)
            {
                result = CanScheduleContent(subject, content, dataHelper);
            }
            else
            {
                var opAccess = Access(subject, content, Operation.LevelScheduleContent, dataHelper);
                result = OperationAccess.Allow.Equals(opAccess);
                if (!result)
                {
                    result = CanScheduleContent(subject, category, dataHelper);
                }
            }
            return result;
        }

        public static bool CanScheduleApp(Subject subject, ScheduledContent schContainer, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            // Only scheduled regions can take apps. Any other scheduled container gives false.
            return (schContainer is ScheduledFormatTemplateRegion)
                && CanScheduleApp(subject, (ScheduledFormatTemplateRegion)schContainer, dataHelper);
        }

        public static bool CanScheduleApp(Subject subject, ScheduledFormatTemplateRegion schRegion, IDataLookupHelper dataHelper)
        {
            return OperationAccess.Allow.Equals(NearestAccessForScheduledRegion(subject, schRegion, Operation.LevelScheduleApp, dataHelper));
        }

        public static bool CanScheduleContent(Subject subject, ScheduledContent schContainer, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            if (schContainer is ScheduledCategory)
            {
                return NearestAccessForScheduledCategory(subject, (ScheduledCategory)schContainer, Operation.LevelScheduleContent, dataHelper) == OperationAccess.Allow;
            }
            else if (schContainer is ScheduledFormatTemplateRegion)
            {
                return NearestAccessForScheduledRegion(subject, (ScheduledFormatTemplateRegion)schContainer, Operation.LevelScheduleContent, dataHelper) == OperationAccess.Allow;
            }
            else
            {
                // Anything that is neither a category nor a region is cast to
                // ScheduledFormatTemplate and checked with the format-template scheduling
                // operation, not the content one.
                return NearestAccessForScheduledFormatTemplate(subject, (ScheduledFormatTemplate)schContainer, Operation.LevelScheduleFormatTemplate, dataHelper) == OperationAccess.Allow;
            }
        }

        /// <summary>
        /// permission to unschedule the specified content from the specified scheduled container
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="content"></param>
        /// <param name="schContainer"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanUnscheduleContent(Subject subject, Content content, ScheduledContent schContainer, IDataLookupHelper dataHelper)
        {
            return CanScheduleContent(subject, content, schContainer, dataHelper);
        }
        /// <summary>
        /// permission to edit the region properties
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="region"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanEditFormatTemplateRegionProperties(Subject subject, FormatTemplateRegion region, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;
            var opAccess = Access(subject, region, Operation.FormatTemplateRegionEditProperties, dataHelper);
            bool result = OperationAccess.Allow.Equals(opAccess);
            // Falls back to the parent template only when the region's own ACL gives None. An
            // explicit Deny on the region is final.
            if (opAccess == OperationAccess.None)
            {
                FormatTemplate parent = region.Parent as FormatTemplate;
                if (parent != null)
                    result = CanEditFormatTemplateProperties(subject, parent, dataHelper);
            }
            return result;
        }

        /// <summary>
        /// does user have the deploy for level? 
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="level"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanDeploy(Subject subject, ILevel level, IDataLookupHelper dataHelper)
        {
            if (dataHelper.IsAdministrator)
                return true;

            bool result = false;
            Company company = dataHelper.Company;
            // The company uses only its own ACL. Locations and channels use the nearest-access
            // walk. Any other level gives false.
            if (level == company)
            {
                result = (OperationAccess.Allow.Equals(Access(subject, company, Operation.LevelDeploy, dataHelper)));
            }
            else if (level is Location)
            {
                result = (OperationAccess.Allow.Equals(NearestAccessForLocation(subject, (Location)level, Operation.LevelDeploy, dataHelper)));
            }
            else if (level is Channel)
            {
                result = (OperationAccess.Allow.Equals(NearestAccessForChannel(subject, (Channel)level, Operation.LevelDeploy, dataHelper)));
            }
            return result;
        }
        /// <summary>
        /// does the user have the ability to view the format template editor?
        /// determining this requires checking all the lists
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanUseTemplates(Subject subject, IDataLookupHelper dataHelper)
        {
            bool result = false;
            // Tests each stored ACL directly, with no inheritance. One Allow on any level for any
            // of the listed operations is enough to show the editor.
            foreach (AccessControlList acl in dataHelper.AccessControlLists)
            {
                if (acl.Access(subject, Operation.CompanyCreateFormatTemplate, dataHelper) == OperationAccess.Allow
                    || acl.Access(subject, Operation.FormatTemplateAddRegion, dataHelper) == OperationAccess.Allow
                    || acl.Access(subject, Operation.FormatTemplateEditProperties, dataHelper) == OperationAccess.Allow
                    || acl.Access(subject, Operation.FormatTemplateRegionEditProperties, dataHelper) == OperationAccess.Allow
                    || acl.Access(subject, Operation.FormatTemplateRegionSchedule, dataHelper) == OperationAccess.Allow
                    || acl.Access(subject, Operation.FormatTemplateSchedule, dataHelper) == OperationAccess.Allow
                    || acl.Access(subject, Operation.LevelCreateTemplateCategory, dataHelper) == OperationAccess.Allow
                    || acl.Access(subject, Operation.LevelScheduleFormatTemplate, dataHelper) == OperationAccess.Allow)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// does the user have the ability to view the app editor?
        /// determining this requires checking all the lists
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanUseApps(Subject subject, IDataLookupHelper dataHelper)
        {
            bool result = false;
            foreach (AccessControlList acl in dataHelper.AccessControlLists)
            {
                if (acl.Access(subject, Operation.CompanyCreateApp, dataHelper) == OperationAccess.Allow
                    || acl.Access(subject, Operation.AppEditProperties, dataHelper) == OperationAccess.Allow
                    || acl.Access(subject, Operation.AppSchedule, dataHelper) == OperationAccess.Allow
                    || acl.Access(subject, Operation.LevelScheduleApp, dataHelper) == OperationAccess.Allow
                    || acl.Access(subject, Operation.LevelCreateAppCategory, dataHelper) == OperationAccess.Allow)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// does the user have the ability to view the content editor?
        /// determining this requires checking all the lists
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanUseContent(Subject subject, IDataLookupHelper dataHelper)
        {
            // Approvers and self-approvers can open the content editor even without any content
            // operation granted.
            bool result = (CanApprove(subject, dataHelper) || CanSelfApprove(subject, dataHelper));
            if (!result)
            {
                foreach (AccessControlList acl in dataHelper.AccessControlLists)
                {
                    if (acl.Access(subject, Operation.CompanyCreateContent, dataHelper) == OperationAccess.Allow
                        || acl.Access(subject, Operation.ContentEditProperties, dataHelper) == OperationAccess.Allow
                        || acl.Access(subject, Operation.ContentSchedule, dataHelper) == OperationAccess.Allow
                        || acl.Access(subject, Operation.LevelCreateContentCategory, dataHelper) == OperationAccess.Allow
                        || acl.Access(subject, Operation.LevelScheduleContent, dataHelper) == OperationAccess.Allow)
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// determine if subject has permissions to approve content
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanApprove(Subject subject, IDataLookupHelper dataHelper)
        {
            bool result = false;
            // Approval rights count only when settings exist and workflow is enabled. Otherwise
            // this is false even for an administrator.
            if ((dataHelper.Settings != null) && (dataHelper.Settings.WorkflowEnabled))
            {
                result = Access(subject, dataHelper.Company, Operation.ApproveItem, dataHelper) == OperationAccess.Allow;
            }
            return result;
        }
        /// <summary>
        /// determine if subject has permissions to approve content with workflow enabled
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanApproveWorkflowEnabled(Subject subject, IDataLookupHelper dataHelper)
        {
            // This skips the workflow setting check and reads only the company's own ACL.
            return Access(subject, dataHelper.Company, Operation.ApproveItem, dataHelper) == OperationAccess.Allow;
        }
        /// <summary>
        /// determine if subject has permissions to self approve content
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        public static bool CanSelfApprove(Subject subject, IDataLookupHelper dataHelper)
        {
            bool result = false;
            if ((dataHelper.Settings != null) && (dataHelper.Settings.WorkflowEnabled))
            {
                result = Access(subject, dataHelper.Company, Operation.SelfApprove, dataHelper) == OperationAccess.Allow;
            }
            return result;
        }
        /// <summary>
        /// determine the level's effective ACL by combining its inherited ACE's into a single ACL
        /// </summary>
        /// <param name="level"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        static public AccessControlList EffectiveAccessControlList(ILevel level, IDataLookupHelper dataHelper)
        {
            return EffectiveAccessControlListImpl(level, dataHelper, false);
        }

        /// <summary>
        /// determine the level's effective ACL from its inherited ACE's only, ignoring the level's own ACL
        /// </summary>
        /// <param name="level"></param>
        /// <param name="dataHelper"></param>
        /// <returns></returns>
        static public AccessControlList EffectiveInheritedAccessControlList(ILevel level, IDataLookupHelper dataHelper)
        {
            return EffectiveAccessControlListImpl(level, dataHelper, true);
        }
        /// <summary>
        /// Chooses how the effective ACL is built by level kind. Tree items inherit along Parent,
        /// repository items add the company ACL, and any other ExternallyReferencedLevel gets only
        /// its own stored ACL. A level that is not an ExternallyReferencedLevel yields null.
        /// </summary>
        static private AccessControlList EffectiveAccessControlListImpl(ILevel level, IDataLookupHelper dataHelper, bool inheritedAclOnly)
        {
            AccessControlList result = null;
            var extLevel = level as ExternallyReferencedLevel;
            if (extLevel != null)
            {
                if ((extLevel is Location) || (extLevel is Channel) || (extLevel is Playlist))
                {
                    result = EffectiveAccessControlListForTreeItem(dataHelper, extLevel, inheritedAclOnly);
                }
                else if ((extLevel is Content) || (extLevel is CategoryBase))
                {
                    result = EffectiveAccessControlListForRepositoryItem(extLevel, dataHelper, inheritedAclOnly);
                }
                else
                {
                    // No inheritance happens here, and the result may be null when the level has
                    // no ACL of its own.
                    result = dataHelper.FindAclForLevel(extLevel);
                }
            }
            return result;
        }
        /// <summary>
        /// ACEs which are always inherited: Location, Channel, Playlist, etc are part of the same tree.
        /// </summary>
        /// <param name="dataHelper"></param>
        /// <param name="extLevel"></param>
        /// <param name="inheritedAclOnly"></param>
        /// <returns></returns>
        static private AccessControlList EffectiveAccessControlListForTreeItem(IDataLookupHelper dataHelper, ExternallyReferencedLevel extLevel, bool inheritedAclOnly)
        {
            // Walks from the level up through Parent to the root, folding each ACL in
            // nearest-first order. Because ApplyAcesFromAcl keeps the first match, the closest
            // level's entry decides for each subject and operation.
            AccessControlList result = new AccessControlList(extLevel);
            // Only operations that apply to this kind of entity survive into the result; inherited
            // parent operations that do not map onto one of them are dropped.
            Operation[] appliableOperations = OperationDescriptor.OperationsForEntity(extLevel);
            List<AccessControlEntry> finalEntries = new List<AccessControlEntry>();

            ILevel a_parent = extLevel;
            bool inheritedAce = false;
            while (a_parent != null)
            {
                AccessControlList acl = null;

                // When only inherited entries are wanted, the level's own ACL is skipped by
                // comparing UniqueId; every ancestor is still read.
                if (!inheritedAclOnly || a_parent.UniqueId != extLevel.UniqueId)
                {

                    // Every ancestor is cast to ExternallyReferencedLevel, so each Parent reached
                    // on this walk has to be one, or the cast throws.
                    acl = dataHelper.FindAclForLevel((ExternallyReferencedLevel)a_parent);
                }
                if (acl != null)
                {
                    ApplyAcesFromAcl(appliableOperations, finalEntries, inheritedAce, acl);
                }
                a_parent = a_parent.Parent;
                // Set after the first pass, so only the starting level's own entries are treated
                // as direct. Every ancestor's entries count as inherited and go through
                // child-operation expansion.
                inheritedAce = true;
            }
            // The result is never null, even with no ACLs anywhere on the path; it then holds an
            // empty entry list.
            result.Entries = finalEntries;

            return result;
        }

        /// <summary>
        /// Merges one ACL's entries into resultEntries, keeping only operations in operationsList.
        /// The first entry added for a given subject and operation wins, so ACLs must be applied
        /// nearest-first; a later, more distant ACL can never override an entry already present.
        /// </summary>
        private static void ApplyAcesFromAcl(Operation[] operationsList, List<AccessControlEntry> resultEntries, bool inherited, AccessControlList acl)
        {
            foreach (AccessControlEntry ace in acl.Entries)
            {
                // An inherited entry is expanded into the child operations it implies, while the
                // level's own entry applies only to its own operation. For example, one parent
                // entry can yield several child entries, each carrying the parent's Access value.
                Operation[] childOpList = inherited ? OperationDescriptor.ChildOperationsFromParentOperation(ace.Operation) : new Operation[] { ace.Operation };
                for (int iChildOp = 0; iChildOp < childOpList.Length; ++iChildOp)
                {
                    Operation childOp = childOpList[iChildOp];
                    // Skips an expanded child operation when the same ACL also holds a separate
                    // entry for that subject and exact operation. The explicit entry then supplies
                    // the value instead of the expanded one.
                    bool isOverriddenByAnotherACE = acl.Entries.Any(s => (!s.Equals(ace)) && (s.Operation == childOp) && (s.SubjectId == ace.SubjectId));
                    // Keeps the nearer level's decision: an entry for this subject and operation
                    // taken from a closer ACL blocks any later one, whether it is Allow or Deny.
                    bool isAlreadyInResultSet = resultEntries.Any(s => (s.Operation == childOp) && (s.SubjectId == ace.SubjectId));
                    if (operationsList.Contains(childOp) && !isOverriddenByAnotherACE && !isAlreadyInResultSet)
                    {
                        // A new entry is built rather than reusing the stored one, so the
                        // Inherited flag and expanded Operation do not alter the source ACL's
                        // entries.
                        var selectedAce = new AccessControlEntry
                        {
                            SubjectId = ace.SubjectId,
                            Operation = childOp,
                            Access = ace.Access,
                            Inherited = inherited
                        };
                        resultEntries.Add(selectedAce);
                    }
                }
            }
        }

        /// <summary>
        /// Repository items get their tree-based entries first, with the company ACL then merged in
        /// as inherited.
        /// </summary>
        static private AccessControlList EffectiveAccessControlListForRepositoryItem(ExternallyReferencedLevel level, IDataLookupHelper dataHelper, bool inheritedAclOnly)
        {
            AccessControlList result = EffectiveAccessControlListForTreeItem(dataHelper, level, inheritedAclOnly);
            var resultTree = result;

            // Content is special: its ACE's are ALWAYS inherited from the company ACE's because company is forced into the UI so user CANNOT
            // escape company-level ACE in favor of any other selection.
            if (dataHelper.Company != null)
            {
                AccessControlList company_acl = dataHelper.FindAclForLevel(dataHelper.Company);
                if (company_acl != null)
                {
                    // as part of the 'force' to company, we completely override the effective permissions with the company.
                    //  - any 'Never' operation should not be allowed in effective if we are Content that requires company perms!
                    result = new AccessControlList(level);
                    // The company entries are applied first, so they take precedence: a tree entry
                    // is added only for a subject and operation not already decided by the
                    // company.
                    List<AccessControlEntry> combinedEntries = new List<AccessControlEntry>();
                    ApplyAcesFromAcl(OperationDescriptor.OperationsForEntity(level), combinedEntries, true, company_acl);
                    if (resultTree != null)
                        combinedEntries.AddRange(resultTree.Entries.Where(t => !combinedEntries.Any(c => (c.Operation == t.Operation) && (c.SubjectId == t.SubjectId))).ToList());
                    result.Entries = combinedEntries;
                }
            }

            // With no company, or a company without an ACL, this returns the tree-only result
            // unchanged.
            return result;
        }
    }
}
