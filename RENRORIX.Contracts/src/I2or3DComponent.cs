using Microsoft.Xna.Framework;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// Anything placed on screen with a position, an origin and a draw depth.
    /// </summary>
    public interface I2or3DComponent
    {
        Vector2 Position { get; set; }
        Vector2 Origin { get; set; }
        float Depth { get; set; }
    }

    /// <summary>
    /// Marks a flat (2D) component.
    /// </summary>
    public interface I2DComponent
    {
    }
}
