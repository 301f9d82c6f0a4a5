/*
 * Declares a label set that passes its constructor arguments straight to BaseLabelSet and adds one
 * key constant, BackColor.
 */
using Common.Component.Labeling;

using Common.DataManagement;

namespace AlvoNo.Labeling
{
    public class BasicBackgroundLabelSet : BaseLabelSet
    {
        public const string BackColor = "BackColor";

        public BasicBackgroundLabelSet(string labelName, OnLabelValueChangedDelegate callbackOnChanged, EventCollectionHelper externalHelper)
			: base(labelName, callbackOnChanged, externalHelper)
		{

		}
    }
}
