using Common.DataManagement;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;

namespace Common.Component.Labeling
{
    /// <summary>
    /// Defines a widget that can set its text color.
    /// </summary>
    public class BasicTextFormatLabelSet : BaseLabelSet
    {
        public const string DefaultTextFormatName = "TextFormat";
        /// <summary>
        /// Relative to the label, e.g. label "Title" gives "Title.TextFormat.TextColor" through
        /// GetNameWithLabelPrefix.
        /// </summary>
        public const string TextColor = DefaultTextFormatName + ".TextColor";


        /// <summary>
        /// Constructor method for a basic text format setup
        /// </summary>
        /// <param name="parentLabelName">Name of a label that will have its regular TextFormat parts modified by this class.  
        /// Would be the parent of the TextFormat variable (ex. [ParentLabelName].TextFormat.TextColor).</param>
        public BasicTextFormatLabelSet(string parentLabelName, OnLabelValueChangedDelegate callbackOnChanged, EventCollectionHelper externalHelper) 
            : base(parentLabelName, callbackOnChanged, externalHelper)
        {
        }
    }
}
