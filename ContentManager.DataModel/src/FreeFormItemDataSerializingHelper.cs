/*
 * Configures SerializingHelper for FreeFormItemData items in FreeFormItemData elements and adds
 * two static converters between a sequence of items and a helper.
 */
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.DataModel
{
    public class FreeFormItemDataSerializingHelper : SerializingHelper<FreeFormItemData>
    {
        private static readonly List<string> _AcceptableTypes = new List<string> 
        {
            "FreeFormBuiltinData", 
            "FreeFormFieldData", 
            "FreeFormTextData", 
            "FreeFormMarkupData",
            "PaginationData",
            "ProgressiveMeterData",
            "ClockFieldData"
        };

        public FreeFormItemDataSerializingHelper()
        {
            _AcceptedTypes = _AcceptableTypes;
            _MainElementName = "FreeFormItemData";
        }

        /// <summary>
        /// Builds a new helper holding the items in order; a null item is kept here but WriteXml
        /// leaves it out, and a null sequence throws in the foreach.
        /// </summary>
        public static FreeFormItemDataSerializingHelper GetFreeFormData(IEnumerable<FreeFormItemData> itemList)
        {
            FreeFormItemDataSerializingHelper freeFormItemDataHelper = new FreeFormItemDataSerializingHelper();

            foreach (FreeFormItemData item in itemList)
            {
                freeFormItemDataHelper.InnerContent.Add(item);
            }

            return freeFormItemDataHelper;
        }

        /// <summary>
        /// Never returns null: the helper's items are copied to a new array, or an empty list comes
        /// back when helper is null or holds no items.
        /// </summary>
        public static IEnumerable<FreeFormItemData> SetFreeFormData(FreeFormItemDataSerializingHelper helper)
        {
            IEnumerable<FreeFormItemData> freeFormDataList;

            if (helper != null && helper.InnerContent.Any())
            {
                freeFormDataList = helper.InnerContent.ToArray();
            }
            else
            {
                freeFormDataList = new List<FreeFormItemData>();
            }

            return freeFormDataList;
        }
    }
}
