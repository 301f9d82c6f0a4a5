using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace RENRORIX.Contracts
{
  /// <summary>
  /// Plugin menu that polls for button presses and draws itself.
  /// </summary>
  public interface IMenuBase
  {
    void CheckForButtonPress();
    SpriteFont ConsoleFont { get; set; }
    void Draw( out SortedList<float, IDrawingObject> doNotBlendList, ComponentType RenderType = ComponentType.All);
    void Reset();

    /// <summary>
    /// Index of the currently highlighted button.
    /// </summary>
    int SelectedButton { get; set; }
  }
}
