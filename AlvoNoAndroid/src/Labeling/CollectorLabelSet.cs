/*
 * Declares a label set that forwards its constructor arguments to BaseLabelSet unchanged and adds
 * three string constants whose values equal their own names.
 */
using Common.Component.Labeling;

using Common.DataManagement;

namespace AlvoNo.Labeling
{
    public class CollectorLabelSet : BaseLabelSet
    {
        public const string AnyCollectorChange = "AnyCollectorChange";
        public const string DataFormatType = "DataFormatType";
        public const string XMLDataFormatXPath = "XMLDataFormatXPath";

        public CollectorLabelSet(string labelName, OnLabelValueChangedDelegate callbackOnChanged, EventCollectionHelper externalHelper)
			: base(labelName, callbackOnChanged, externalHelper)
		{

		}
    }
}
