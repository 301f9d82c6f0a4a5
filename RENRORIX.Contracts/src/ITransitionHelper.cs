using Microsoft.Xna.Framework;

namespace RENRORIX.Contracts
{
  /// <summary>
  /// Each transition method returns an int status and runs over duration, measured from the
  /// supplied game time.
  /// </summary>
  public interface ITransitionHelper
  {
    /// Retrieve whether this transition helper has finished
    bool Done { get; }

    /// Cancel transitions that are currently in progress
    void CancelTransitions();

    /// Update method that figures out the amount of time that has elapsed since the last update call to the helper, and then applies the
    /// changes to the object required.
    void Update( GameTime gametime );

    /// Fade to a color
    int FadeTo( GameTime gametime, Color color, uint duration );

    /// Fade in method
    int FadeIn( GameTime gametime, float fadeval, uint duration );

    /// Fade out method
    int FadeOut( GameTime gametime, float fadeval, uint duration );

    /// Slide a window method
    int SlideWindow( GameTime gametime, Vector2 pos, int width, int height, uint duration, bool useanimation = false, AnimationTypes animationType = AnimationTypes.INOUT);

    /// Wipe on method
    int WipeOn( GameTime gametime, float direction, uint duration );

    /// Wipe off method
    int WipeOff( GameTime gametime, float direction, uint duration );

    /// Rotate method
    int Rotate( GameTime gametime, float rotateaangleamount, uint duration, bool useanimation = false, AnimationTypes animationType = AnimationTypes.INOUT);
  }
}
