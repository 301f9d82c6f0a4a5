using Common.DataManagement;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Common.Component.Labeling
{
    /// <summary>
    /// Defines a widget that can set its text color and background color.
    /// </summary>
    public class FrameTextFormatLabelSet : BasicTextFormatLabelSet
    {
        /// <summary>
        /// Nested under TextFormat, so label "Frame" gives "Frame.TextFormat.BackColor".
        /// </summary>
        public const string BackColor = DefaultTextFormatName + ".BackColor";
        public const string BorderColor = DefaultTextFormatName + ".BorderColor";

        /// <summary>
        /// Constructor method for a basic text format setup
        /// </summary>
        /// <param name="parentLabelName">Name of a label that will have its regular TextFormat parts modified by this class.  
        /// Would be the parent of the TextFormat variable (ex. [ParentLabelName].TextFormat.TextColor).</param>
        public FrameTextFormatLabelSet(string parentLabelName, OnLabelValueChangedDelegate callbackOnChanged, EventCollectionHelper externalHelper) 
            : base(parentLabelName, callbackOnChanged, externalHelper)
        {
        }

        public override void Dispose()
        {
            if (_ExternalEcHelper != null)
            {
                // Also removes the "Label.TextFormat" entry itself, which need not be in the
                // registered list, before the base removes the registered names.
                _ExternalEcHelper.Remove(GetNameWithLabelPrefix( DefaultTextFormatName));
            }
            base.Dispose();
        }
    }
}
