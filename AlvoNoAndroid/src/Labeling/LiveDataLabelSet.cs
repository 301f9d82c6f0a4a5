/*
 * Extends BasicBackgroundLabelSet, so it inherits the BackColor constant, adds a PageDuration
 * constant, and passes its constructor arguments through unchanged.
 */
using Common.Component.Labeling;

using Common.DataManagement;

namespace AlvoNo.Labeling
{
    public class LiveDataLabelSet : BasicBackgroundLabelSet
    {
        public const string PageDuration = "PageDuration";

        public LiveDataLabelSet(string labelName, OnLabelValueChangedDelegate callbackOnChanged, EventCollectionHelper externalHelper)
			: base(labelName, callbackOnChanged, externalHelper)
		{

		}
    }
}
