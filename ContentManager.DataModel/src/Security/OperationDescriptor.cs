/*
 * Maps security Operation values to display labels and groups them into the sets that apply to
 * each kind of level entity. OperationsForEntity picks one of those sets by testing the runtime
 * type of an ILevel in a fixed order, and ChildOperationsFromParentOperation expands one operation
 * into the operations it also grants on child entities. The class holds no state: every array
 * property builds a new array on each read, so a caller may change the array it gets without
 * affecting later reads. ContentCategoryOperations is built on top of ContentOperations, so
 * changing the content set changes both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel.Apps;

namespace ContentManager.DataModel.Security
{
    public static class OperationDescriptor
    {
        /// <summary>
        /// Returns a fixed English label for the operation. Several operations share a label, for
        /// example "Edit Properties" for LevelEditProperties, ContentEditProperties,
        /// FormatTemplateEditProperties and FormatTemplateRegionEditProperties. A label alone
        /// therefore does not identify an operation, and the caller must pair it with the entity
        /// the operation belongs to.
        /// </summary>
        public static string Text(Operation op)
        {
            string text;
            switch (op)
            {
                case Operation.CompanyCreateFormatTemplate:
                    text = "Create, Delete and Manage Templates";
                    break;
                case Operation.CompanyCreateContent:
                    text = "Create, Delete and Manage Content";
                    break;
                case Operation.CompanyCreateApp:
                    text = "Create, Delete and Manage Apps";
                    break;
                case Operation.AppEditProperties:
                    text = "Configure";
                    break;
                case Operation.AppSchedule:
                    text = "Add to/Remove from Schedule";
                    break;
                case Operation.LevelScheduleApp:
                    text = "Add Apps to Schedule";
                    break;
                case Operation.LevelCreateContentCategory:
                    text = "Create Content Categories";
                    break;
                case Operation.LevelCreateTemplateCategory:
                    text = "Create Template Categories";
                    break;
                case Operation.LevelCreateAppCategory:
                    text = "Create App Categories";
                    break;
                case Operation.LevelEditProperties:
                    text = "Edit Properties";
                    break;
                case Operation.LevelDeploy:
                    text = "Deploy";
                    break;
                case Operation.LevelScheduleFormatTemplate:
                    text = "Add Templates to Schedule";
                    break;
                case Operation.LevelScheduleContent:
                    text = "Add Content to Schedule";
                    break;
                case Operation.LevelCreateLocation:
                    text = "Create and Delete Locations";
                    break;
                case Operation.LevelCreatePlayer:
                    text = "Create and Delete Players";
                    break;
                case Operation.ContentEditProperties:
                    text = "Edit Properties";
                    break;
                case Operation.ContentSchedule:
                    text = "Add to/Remove from Schedule";
                    break;
                case Operation.FormatTemplateEditProperties:
                    text = "Edit Properties";
                    break;
                case Operation.FormatTemplateAddRegion:
                    text = "Create and Delete Regions";
                    break;
                case Operation.FormatTemplateSchedule:
                    text = "Add to/Remove from Schedule";
                    break;
                case Operation.FormatTemplateRegionEditProperties:
                    text = "Edit Properties";
                    break;
                case Operation.FormatTemplateRegionSchedule:
                    text = "Add to/Remove from Schedule";
                    break;
                case Operation.ApproveItem:
                    text = "Approve Item";
                    break;
                case Operation.SelfApprove:
                    text = "Self Approve";
                    break;
                // Any Operation without a case lands here, including an integer cast to Operation
                // that matches no member. A new enum member therefore needs a case added above, or
                // Text throws at run time for it.
                default:
                    throw new ArgumentOutOfRangeException("op");
            }
            return text;
        }

        /// <summary>
        /// Operations offered on a company. This is the only set that contains ApproveItem and
        /// SelfApprove. It also carries every Level-prefixed creation, deploy and scheduling
        /// operation.
        /// </summary>
        public static Operation[] CompanyOperations
        {
            get
            {
                return new[]
                {
                    Operation.CompanyCreateFormatTemplate,
                    Operation.CompanyCreateContent,
                    Operation.CompanyCreateApp,
                    Operation.LevelCreateContentCategory,
                    Operation.LevelCreateTemplateCategory,
                    Operation.LevelCreateAppCategory,
                    Operation.LevelEditProperties,
                    Operation.LevelDeploy,
                    Operation.LevelScheduleApp,
                    Operation.LevelScheduleFormatTemplate,
                    Operation.LevelScheduleContent,
                    Operation.LevelCreateLocation,
                    Operation.LevelCreatePlayer,
                    Operation.ApproveItem,
                    Operation.SelfApprove
                };
            }
        }

        /// <summary>
        /// Same as the company's level operations minus the category-creation ones. It keeps
        /// LevelCreateLocation and LevelCreatePlayer, which the player, channel and playlist sets
        /// do not include.
        /// </summary>
        public static Operation[] LocationOperations
        {
            get
            {
                return new[]
                {
                    Operation.LevelEditProperties,
                    Operation.LevelDeploy,
                    Operation.LevelScheduleApp,
                    Operation.LevelScheduleFormatTemplate,
                    Operation.LevelScheduleContent,
                    Operation.LevelCreateLocation,
                    Operation.LevelCreatePlayer
                };
            }
        }

        /// <summary>
        /// OperationsForEntity returns this set for a Machine. Its members are the same as
        /// ChannelOperations, but the two are built separately, so changing one does not change the
        /// other.
        /// </summary>
        public static Operation[] PlayerOperations
        {
            get
            {
                return new[]
                {
                    Operation.LevelEditProperties,
                    Operation.LevelDeploy,
                    Operation.LevelScheduleApp,
                    Operation.LevelScheduleFormatTemplate,
                    Operation.LevelScheduleContent
                };
            }
        }

        /// <summary>
        /// Same as ChannelOperations without LevelDeploy, so a playlist offers no deploy operation.
        /// </summary>
        public static Operation[] PlaylistOperations
        {
            get
            {
                return new[]
                {
                    Operation.LevelEditProperties,
                    Operation.LevelScheduleApp,
                    Operation.LevelScheduleFormatTemplate,
                    Operation.LevelScheduleContent
                };
            }
        }

        public static Operation[] ChannelOperations
        {
            get
            {
                return new[]
                {
                    Operation.LevelEditProperties,
                    Operation.LevelDeploy,
                    Operation.LevelScheduleApp,
                    Operation.LevelScheduleFormatTemplate,
                    Operation.LevelScheduleContent
                };
            }
        }

        /// <summary>
        /// Mixes a level operation, a company operation and both app operations. A grant made on an
        /// app category can therefore cover creating apps in it as well as configuring and
        /// scheduling them.
        /// </summary>
        public static Operation[] SignAppCategoryOperations
        {
            get
            {
                return new[]
                {
                    Operation.LevelCreateAppCategory,
                    Operation.CompanyCreateApp,
                    Operation.AppEditProperties,
                    Operation.AppSchedule
                };
            }
        }

        /// <summary>
        /// A subset of SignAppCategoryOperations covering only configuring and scheduling a single
        /// app.
        /// </summary>
        public static Operation[] AppOperations
        {
            get
            {
                return new[] {Operation.AppEditProperties, Operation.AppSchedule};
            }
        }

        /// <summary>
        /// Built the same way as SignAppCategoryOperations: category creation, template creation,
        /// and the per-template edit and schedule operations.
        /// </summary>
        public static Operation[] FormatTemplateCategoryOperations
        {
            get
            {
                return new[]
                {
                    Operation.LevelCreateTemplateCategory,
                    Operation.CompanyCreateFormatTemplate,
                    Operation.FormatTemplateEditProperties,
                    Operation.FormatTemplateSchedule
                };
            }
        }

        /// <summary>
        /// Besides the template's own operations, it includes LevelScheduleContent so content can
        /// be scheduled against a template.
        /// </summary>
        public static Operation[] FormatTemplateOperations
        {
            get
            {
                return new[]
                {
                    Operation.FormatTemplateEditProperties,
                    Operation.FormatTemplateAddRegion,
                    Operation.FormatTemplateSchedule,
                    Operation.LevelScheduleContent
                };
            }
        }

        /// <summary>
        /// A region offers its own edit and schedule operations plus LevelScheduleContent and
        /// LevelScheduleApp, so both content and apps can be scheduled into it.
        /// </summary>
        public static Operation[] FormatTemplateRegionOperations
        {
            get
            {
                return new[]
                {
                    Operation.FormatTemplateRegionEditProperties,
                    Operation.FormatTemplateRegionSchedule,
                    Operation.LevelScheduleContent,
                    Operation.LevelScheduleApp
                };
            }
        }

        /// <summary>
        /// Copies ContentOperations, then the collection initializer appends two more. The result
        /// is ContentEditProperties, ContentSchedule, LevelCreateContentCategory and
        /// CompanyCreateContent, in that order.
        /// </summary>
        public static Operation[] ContentCategoryOperations
        {
            get
            {
                return new List<Operation>(ContentOperations)
                {
                    Operation.LevelCreateContentCategory,
                    Operation.CompanyCreateContent
                }.ToArray();
            }
        }

        public static Operation[] ContentOperations
        {
            get
            {
                return new[]
                {
                    Operation.ContentEditProperties,
                    Operation.ContentSchedule
                };
            }
        }

        /// <summary>
        /// Chooses the operation set by type tests, and the first test that matches wins. A type
        /// that derives from a type tested later gets the earlier branch's set, so reordering these
        /// tests can change which set an entity receives. A null entity fails every `is` test and
        /// falls through to the empty array.
        /// </summary>
        public static Operation[] OperationsForEntity(ILevel entity)
        {
            Operation[] operations;
            if (entity is Company)
            {
                operations = CompanyOperations;
            }
            else if (entity is Location)
            {
                operations = LocationOperations;
            }
            else if (entity is Machine)
            {
                operations = PlayerOperations;
            }
            else if (entity is Channel)
            {
                operations = ChannelOperations;
            }
            else if (entity is Playlist)
            {
                operations = PlaylistOperations;
            }
            else if (entity is FormatTemplateCategory)
            {
                operations = FormatTemplateCategoryOperations;
            }
            else if (entity is SignAppCategory)
            {
                operations = SignAppCategoryOperations;
            }
            else if (entity is SignApp)
            {
                operations = AppOperations;
            }
            else if (entity is FormatTemplateRegion)
            {
                operations = FormatTemplateRegionOperations;
            }
            else if (entity is FormatTemplate)
            {
                operations = FormatTemplateOperations;
            }
            else if (entity is ContentCategory)
            {
                operations = ContentCategoryOperations;
            }
            else if (entity is Content)
            {
                operations = ContentOperations;
            }
            else
            {
                // An unrecognised entity type gets an empty array rather than null, so callers can
                // enumerate the result without a null check.
                operations = new Operation[0];
            }
            return operations;
        }

        /// <summary>
        /// Expands an operation granted on a parent into the operations it also grants on children.
        /// In every branch the result contains the input operation itself. The method does not
        /// recurse, so each case lists the full set it reaches. For example,
        /// LevelScheduleFormatTemplate yields both FormatTemplateSchedule and
        /// FormatTemplateRegionSchedule directly, instead of relying on FormatTemplateSchedule
        /// being expanded again.
        /// </summary>
        public static Operation[] ChildOperationsFromParentOperation(Operation operation)
        {
            // Every branch below assigns a new array, so this null is never returned.
            Operation[] operations = null;
            switch (operation)
            {
                // Creating templates also grants editing templates, adding regions and editing
                // region properties. It does not grant any schedule operation.
                case Operation.CompanyCreateFormatTemplate:
                    operations = new[]
                    {
                        Operation.FormatTemplateEditProperties,
                        Operation.FormatTemplateAddRegion,
                        Operation.FormatTemplateRegionEditProperties,
                        Operation.CompanyCreateFormatTemplate
                    };
                    break;
                // Creating content extends to editing content properties, but not to
                // ContentSchedule.
                case Operation.CompanyCreateContent:
                    operations = new[]
                    {
                        Operation.ContentEditProperties,
                        Operation.CompanyCreateContent
                    };
                    break;
                // Creating apps extends to configuring them, but not to AppSchedule.
                case Operation.CompanyCreateApp:
                    operations = new[]
                    {
                        Operation.AppEditProperties,
                        Operation.CompanyCreateApp
                    };
                    break;
                // Scheduling apps at a level grants AppSchedule on each app below it.
                case Operation.LevelScheduleApp:
                    operations = new[]
                    {
                        Operation.LevelScheduleApp,
                        Operation.AppSchedule
                    };
                    break;
                // Reaches both template and region scheduling in one step. Example: the input
                // LevelScheduleFormatTemplate returns three operations: itself,
                // FormatTemplateSchedule and FormatTemplateRegionSchedule.
                case Operation.LevelScheduleFormatTemplate:
                    operations = new[]
                    {
                        Operation.LevelScheduleFormatTemplate,
                        Operation.FormatTemplateSchedule,
                        Operation.FormatTemplateRegionSchedule
                    };
                    break;
                // Scheduling content at a level grants ContentSchedule on each content item.
                case Operation.LevelScheduleContent:
                    operations = new[]
                    {
                        Operation.LevelScheduleContent,
                        Operation.ContentSchedule
                    };
                    break;
                // Editing a template's properties extends to editing the properties of its
                // regions.
                case Operation.FormatTemplateEditProperties:
                    operations = new[]
                    {
                        Operation.FormatTemplateEditProperties,
                        Operation.FormatTemplateRegionEditProperties
                    };
                    break;
                // Scheduling a template extends to scheduling its regions.
                case Operation.FormatTemplateSchedule:
                    operations = new[]
                    {
                        Operation.FormatTemplateSchedule,
                        Operation.FormatTemplateRegionSchedule
                    };
                    break;
                // Unlike Text, the default case never throws. Any other operation, including
                // ApproveItem and SelfApprove, maps to a one-element array holding just itself.
                default:
                    operations = new[] {operation};
                    break;
            }
            return operations;
        }
    }
}
