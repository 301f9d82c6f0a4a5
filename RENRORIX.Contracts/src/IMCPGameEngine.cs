using System;

#if ANDROID
using Android.OS;
#endif

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using log4net;
using Common.Engine;

namespace RENRORIX.Contracts
{
    public interface IMCPGameEngine
    {
        IMCPContentMgr GlobalContentMgr { get; }
        
        IServiceProvider RENRORIXLocalServiceProvider { get; }
        IServiceProvider RENRORIXGlobalServiceProvider { get; }

        IMCPSystemEventNotify RENRORIXSystemEventNotify { get; }

        ILog DebugLogger { get; }

        ILogWriter_ProofOfPlay ProofOfPlayLogger { get; }

        ILog AuditLogger { get; }
        
        GameTime CurrentGameTime { get; }

        bool ConstrainScreenProportions { get; set; }

        GraphicsDevice GraphicsDevice { get; }

        GameServiceContainer GameServices { get; }

        int MaxScreenWidth { get; }
        int MaxScreenHeight { get; }

        int NativeGameScreenWidth { get; }
        int NativeGameScreenHeight { get; }

        int GetDisplayRotation();
        void SetNativeGameScreenDimensions(uint width, uint height);

        void GetNativeGameScreenDimensions(out int width, out int height);
        
        void ResetProjectionMatrix(int width, int height);

        Vector2 ScreenToLocalCoord(IMCPGameComponent sc, Vector2 screenCoord);

        void GetGameScreenInfo(IMCPGameInterface game);

        /// Draws spritefont objects
        void DrawStringObject(IMCPGameComponent panel, SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effect, float layerDepth, Effect shadereffect);

        /// Draws custom panels
        void DrawRectObject(IMCPGameComponent panel, Vector2 position, int width, int height, Color color, float rotation, Vector2 origin, Vector2 scale, float layerDepth, Effect shadereffect);

        /// Draws custom panels
        void DrawSpriteObject(IMCPGameComponent panel, Texture2D texture, Vector2 position, Rectangle sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effect, float layerDepth, Effect shadereffect);
        void DrawSpriteObject(IMCPGameComponent panel, Texture2D texture, Vector2 position, System.Nullable<RectangleF> sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effect, float layerDepth, Effect shadereffect);

        /// Draws 3d component stuff
        void Draw3DObject(IMCPGameComponent panel, IMCPGameComponent component, Vector2 position, int width, int height, Color color, float rotation, Vector2 origin, Vector2 scale, float layerDepth, Effect lightingeffect, bool clearZBuffer = false);


        #region Rendering Components into ScreenComponents
        
        void AddGameScreen(IMCPGameComponent gameScreen);

        bool ContainsGameScreen(IMCPGameComponent gameScreen);

        bool RemoveGameScreen(IMCPGameComponent gameScreen);
        #endregion

        void CaptureScreenShot(String fileNameWithPath);

        /// Render all the objects in this panel/component
        RenderTarget2D GetRenderTarget();
        bool RenderingToRenderTarget();

        /// Set up a callback system to take for display size changed events notification to the
        /// handler.
        void AddDisplaySizeChangedHandler(DisplaySizeChangedDelegate displaySizeHandler);
        void RemoveDisplaySizeChangedHandler(DisplaySizeChangedDelegate displaySizeHandler);
    }
}
