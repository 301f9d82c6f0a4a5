using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace RENRORIX.Contracts
{
  /// This is our basic class for an object that needs to live inside the renrorix game engine.
  public interface IMCPGameComponent
  {

    /// Has this component been initialized yet
    bool Initialized { get; set; }
    
    /// Are we visible or not
    bool Visible { get; set; }

    /// Returns status indicating whether this game component is ready to play.
    bool IsReady { get; }

    /// Returns status indicating whether this game component is almost ready to exit.
    bool IsAlmostDone { get; }

    /// Setting this value will allow this component to return if if it's about to finish
    /// and generate an OnComponentAlmostDone event so that the next scene (if any) can 
    /// be loaded during this components last second.
    uint AlmostDoneWarningTime { get; set; }

    /// Wheter this RENRORIXGameComponent has finished or not
    bool Done { get; }
       

    /// Whether a transition that affects the Done property of this game component has began
    bool DoneTransition { get; }
        

    /// Load content such as a sprite or something
    bool LoadContent();

    /// Checks for any new input data and updates the stuffed accordingly
    void Input();
        
    /// Update object with game time and refresh screen
    void Update( GameTime gameTime );

    /// The time has arrived to draw our next frame
    void Draw();

    #region Properties reguarding our designated status

    /// Add this component to the game engine.

    #region Add/Remove Functions
    
    bool AddComponent();

    /// <summary>
    /// Adds this component under the given screen instead of directly to the engine.
    /// </summary>
    bool AddComponent(IGameScreen parent);

    /// Remove this component.
    void RemoveComponent();
    #endregion


    /// Dispse all assets
    void Dispose();

    /// Retrieve the game component's status code.
    int StatusCode { get; }

    /// Retrieve whether this game component has been added to the game engine or not.
    bool IsStarted { get; }

    /// Reset the content (clean all cached variables)
    void ResetContent();

    #endregion 
  }
}
