using Common.DataManagement;
using RENRORIX;
using RENRORIX.Contracts;

namespace Common.Component.Labeling
{
    /// <summary>
    /// Defines the label naming convention of a component that will draw a color with a border from
    /// the format settings of the component that this type of label class is registered to.
    /// </summary>
    public class FormatTemplateRegionLabelSet : BaseLabelSet
    {
      
        /// <summary>
        /// These are directly under the label, e.g. "Box.BackColor", unlike
        /// FrameTextFormatLabelSet, which nests them under TextFormat.
        /// </summary>
        public const string BackColor = "BackColor";
        public const string BorderColor = "BorderColor";


        public FormatTemplateRegionLabelSet(string labelName, OnLabelValueChangedDelegate callbackOnChanged, EventCollectionHelper externalHelper) : base(labelName, callbackOnChanged, externalHelper)
        {
        }


    }
}
