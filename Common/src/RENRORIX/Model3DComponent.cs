/*
 * An abstract screen component adding an overridable drawing hook that takes a screen matrix.
 */
using Microsoft.Xna.Framework;
using RENRORIX.Contracts;
// ReSharper disable InconsistentNaming

namespace RENRORIX
{
    public abstract class Model3DComponent : ScreenComponent
    {
        public Model3DComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(parentScreen, contentManager, panel)
        {}

        /// <summary>
        /// Does nothing unless overridden; because of ref, an override can change the caller's
        /// matrix.
        /// </summary>
        public virtual void SortedDrawHelper(ref Matrix screenMatrix){}
    }
}
