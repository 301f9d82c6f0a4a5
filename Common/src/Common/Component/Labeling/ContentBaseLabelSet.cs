using Common.DataManagement;
using RENRORIX;
using RENRORIX.Contracts;

namespace Common.Component.Labeling
{
    /// <summary>
    /// A base class for any component that needs to listen to non-action event settings.
    /// </summary>
    public class ContentBaseLabelSet : BaseLabelSet
    {
        /// <summary>
        /// A relative name; give it to GetNameWithLabelPrefix to get "Label.Duration".
        /// </summary>
        public const string Duration = "Duration";


        public ContentBaseLabelSet(string labelName, OnLabelValueChangedDelegate callbackOnChanged, EventCollectionHelper externalHelper) : base(labelName, callbackOnChanged, externalHelper)
        {
        }
    }
}
