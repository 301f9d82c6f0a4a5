/*
 * Operations checked by the security model and the access result stored for each. Both enums
 * number implicitly from zero, so reordering members changes their values.
 */
using System;

namespace ContentManager.DataModel.Security
{
    [Serializable]
    public enum Operation
    {
        CompanyCreateFormatTemplate,
        CompanyCreateContent,
        CompanyCreateApp,
        LevelCreateContentCategory,
        LevelCreateTemplateCategory,
        LevelCreateAppCategory,
        LevelEditProperties,
        LevelDeploy,
        LevelScheduleApp,
        LevelScheduleFormatTemplate,
        LevelScheduleContent,
        LevelCreateLocation,
        LevelCreatePlayer,
        ContentEditProperties,
        AppEditProperties,
        AppSchedule,
        ContentSchedule,
        FormatTemplateEditProperties,
        FormatTemplateAddRegion,
        FormatTemplateSchedule,
        FormatTemplateRegionEditProperties,
        FormatTemplateRegionSchedule,
        ApproveItem,
        SelfApprove,
    }

    [Serializable]
    public enum OperationAccess
    {
        /// <summary>
        /// None is 0, so default(OperationAccess) is None, neither Allow nor Deny.
        /// </summary>
        None,
        Allow,
        Deny,
    }
}
