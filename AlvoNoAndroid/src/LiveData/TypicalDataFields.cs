/*
 * Provides shared field definitions that set only a field name, such as Duration, UpdateInterval
 * or Cache. Each is a single static instance of a settable type, so any change to one of its
 * properties is seen by every user of that field.
 */
namespace AlvoNo.LiveData
{
    using ContentManager.DataModel;

    /// <summary>
    /// Static class that contains typical fields.
    /// </summary>
    public static class TypicalDataFields
    {
        public static readonly FreeFormFieldData DurationField = new FreeFormFieldData
        {
            FieldName = "Duration",
        };
        public static readonly FreeFormFieldData UpdateIntervalField = new FreeFormFieldData
        {
            FieldName = "UpdateInterval",
        };
        public static readonly FreeFormFieldData ContentNameField = new FreeFormFieldData
        {
            FieldName = "ContentName",
        };
        public static readonly FreeFormFieldData ContentTypeField = new FreeFormFieldData
        {
            FieldName = "ContentType",
        };
        public static readonly FreeFormFieldData CacheField = new FreeFormFieldData
        {
            FieldName = "Cache",
        };
    }

}
