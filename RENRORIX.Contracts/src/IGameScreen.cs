using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Collections;

namespace RENRORIX.Contracts
{
  /// <summary>
  /// Top-level screen that gathers its child components and draws them in depth order.
  /// </summary>
  public interface IGameScreen : IScreenComponent
  {
    IMCPGameComponent Scaler { get; }
    IMCPGameEngine Engine { get; }
    Vector2 RelativeOrigin { get; set; }

    void Add();
    
    void Remove();

    void Reset();

    /// <summary>
    /// The result is keyed by layer depth; a SortedList rejects duplicate keys, so depths must be
    /// unique.
    /// </summary>
    SortedList<float, IMCPGameComponent> GatherComponentsToDraw(ComponentType RenderType = ComponentType.All);
    void EarlyDraw(SortedList<float, IMCPGameComponent> drawing);
    /// <summary>
    /// Components that must not be blended are handed back through doNotBlendList to be drawn
    /// separately.
    /// </summary>
    void Draw(out SortedList<float, IDrawingObject> doNotBlendList, ComponentType RenderType = ComponentType.All);
    void LateDraw(SortedList<float, IMCPGameComponent> drawing);

    void Disable();

    string ToString();

    void Initialize();
  }
}
