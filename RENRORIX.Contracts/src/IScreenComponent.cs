using Microsoft.Xna.Framework;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// Drawable component with its own size, tint and transition helper.
    /// </summary>
    public interface IScreenComponent : IMCPGameComponent, I2or3DComponent
    {
        /// Access to the object's (local) unique id
        int ObjectID { get; }

        /// How wide is this screencomponent
        int Width { get; set; }

        /// How tall is this screencomponent
        int Height { get; set; }

        /// Color for this screen component.  By default this color
        /// will be glommed on to all drawings attempts.
        Color ScreenComponentColor { get; set; }

        /// <summary>
        /// Runs fades, slides, wipes and rotations on this component.
        /// </summary>
        ITransitionHelper TransitionHelperInterface { get; }
        

    }
}
