/*
 * Runs rendering, input and screen layout for an XNA-style engine on Android. Input, Update and
 * Draw sort GameScreens by depth, and the first screen that blocks input, update or drawing drops
 * the screens past it unless they override the block. Draw*Object methods only queue objects by
 * layer depth into the current render-stack level. DrawRenderList later turns them into vertices
 * through the panel chain, ScreenMatrix and the active world-view-projection. SetupEngine must
 * follow the constructor, since it builds the states, effects, base stack level and root screens
 * and sets IsInitialized, which the DisplayRotation setter requires. Screenshot flags are served
 * at the end of Draw.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Resources;  //For reading in embedded resources
using System.IO;   //Ditto
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

using RENRORIX.Contracts;
using RENRORIX.Engine;
using CommonShared;

using log4net;

using Common.Engine;

namespace RENRORIX
{	
    /// <summary>
    /// One engine instance is tied to one GameWindow, but the blend and sampler states declared
    /// static below are created once and shared by every instance in the process.
    /// </summary>
    public class RENRORIXGameEngine : IMCPGameEngine
	{       
		#region private attributes 
        
        /// <summary>
        /// Fetched from the global service container in SetupEngine; the orientation handlers write
        /// the current DisplayOrientation name into it under the "_orientation" variable.
        /// </summary>
        private IVariableContainer                  _VariableContainer;
        /// <summary>
        /// Filled by the Subscribe call in the constructor and left null when no event notifier is
        /// registered; SaveTextureThreadBody triggers it after a screenshot file has been written.
        /// </summary>
        private IMCPSystemEvent                     _ScreenShotCapturedCheckEvent;       

        /// <summary>
        /// Loaded in SetupEngine through DefaultScreen, so it exists only after setup;
        /// DefaultEffects hands out clones of it, so callers never change the engine's own copy.
        /// </summary>
        protected Microsoft.Xna.Framework.Graphics.Effect                  _ZalvaTroEffects;
        /// <summary>
        /// Cached WorldViewProj parameter of the shared effect; SetRenderTarget and
        /// ResetProjectionMatrix rewrite it whenever the target or projection changes.
        /// </summary>
        protected Microsoft.Xna.Framework.Graphics.EffectParameter         _ZalvaTroWVPParam;       
       
        /// <summary>
        /// Filled on first successful lookup by the ProofOfPlayLogger property; it stays null until
        /// the global container can supply a logger.
        /// </summary>
        private ILogWriter_ProofOfPlay              _ProfOfPlayLogger                   = null;        
        /// <summary>
        /// Static, so the most recently constructed engine decides which logger every instance
        /// writes to.
        /// </summary>
        protected static ILog                       _DebugLogger                        = null;
        protected static ILog                       _AuditLogger                        = null;

		#endregion

        #region protected and public attributes

        /// <summary>
        /// Null until SetupEngine runs; every GraphicsDevice access before that fails.
        /// </summary>
        protected GraphicsDevice                    _GraphicsDevice                     = null;
        /// <summary>
        /// Raised by outside code; the next Draw sends output to the back buffer, flushes an empty
        /// sprite batch and clears the flag again.
        /// </summary>
        public bool                                 DeviceLostFlag                      = false;
        /// <summary>
        /// Built in SetupEngine; RestoreSamplerState puts it back into sampler slot 0 after code
        /// that changed the sampler.
        /// </summary>
        protected SamplerState                      _DefaultSamplerState                = null;
        /// <summary>
        /// Culls counter-clockwise faces, enables multisampling and turns scissor testing on, so
        /// scissor rectangles set through the render stack take effect.
        /// </summary>
        protected RasterizerState                   _DefaultRasterizerState             = null;
        /// <summary>
        /// Used only for text objects, with one Begin and End pair per string in DrawRenderList.
        /// </summary>
        protected SpriteBatch                       _SpriteBatch                        = null;
        
        //Values for all the different shader types.
        protected BasicEffect                       _DefaultStencilEffects              = null;
        /// <summary>
        /// Default effect for sprites and video frames that bring no shader of their own; its
        /// WorldViewProj and Texture parameters are cached below.
        /// </summary>
        protected BasicEffect                       _DefaultSpriteEffects               = null;
        /// <summary>
        /// Cached handle, so each sprite draw sets its texture without a name lookup.
        /// </summary>
        protected EffectParameter                   _DefaultSpriteTextureParam          = null;
        /// <summary>
        /// Kept in step with the active world-view-projection by SetRenderTarget,
        /// ResetProjectionMatrix and the sprite branch of DrawRenderList.
        /// </summary>
        protected EffectParameter                   _DefaultSpriteWVPParam              = null;
        /// <summary>
        /// Default vertex-colored effect for rectangles; DrawStencilCutout also draws with it.
        /// </summary>
        protected BasicEffect                       _DefaultRectEffects                 = null;
        protected EffectParameter                   _DefaultRectWVPParam                = null;
        /// <summary>
        /// Clone of the shared effect set to the full-ellipse techniques; the parameters below are
        /// rewritten for every ellipse drawn.
        /// </summary>
        protected Effect                            _DefaultEllipseEffects              = null;
        protected EffectParameter                   _DefaultEllipseWVPParam             = null;
        protected EffectParameter                   _DefaultEllipseLineThicknessParam   = null;
        protected EffectParameter                   _DefaultEllipseWidthParam           = null;
        protected EffectParameter                   _DefaultEllipseHeightParam          = null;
        protected EffectParameter                   _DefaultEllipsePartialParam         = null;
        /// <summary>
        /// Second clone of the shared effect for partial ellipses, so switching its technique
        /// leaves the full-ellipse effect alone.
        /// </summary>
        protected Effect                            _DefaultPartialEllipseEffects       = null;
        protected EffectParameter                   _DefaultPartialEllipseWVPParam      = null;
        protected EffectParameter                   _DefaultPartialEllipseLineThicknessParam    = null;
        protected EffectParameter                   _DefaultPartialEllipseWidthParam            = null;
        protected EffectParameter                   _DefaultPartialEllipseHeightParam           = null;
        protected EffectParameter                   _DefaultPartialEllipsePartialParam          = null;
        /// <summary>
        /// Default effect for text; DrawRenderList loads the active world-view-projection into it
        /// before each string.
        /// </summary>
        protected BasicEffect                       _DefaultTextEffects                 = null;
        protected EffectParameter                   _DefaultTextWVPParam                = null;
        /// <summary>
        /// Skinned effect with default lighting and its first directional light turned on; it is
        /// set up in SetupEngine only.
        /// </summary>
        protected SkinnedEffect                     _Default3DEffects                   = null;
        /// <summary>
        /// Empty until SetupEngine sets it to 8191 by 8191; it serves as the "no scissor" rectangle
        /// for the whole render stack.
        /// </summary>
        protected Rectangle                         _DefaultScissorRect                 = new Rectangle();
        
        /// <summary>
        /// Used to indicate a drawing object should be sent to the back buffer
        /// </summary>
        public const RenderTarget2D                 NoRenderTarget                      = null;

        /// <summary>
        /// Top level of the render stack; the base level is created in SetupEngine and every
        /// Draw*Object call adds to its RenderList, so drawing before setup fails.
        /// </summary>
        protected DrawStackObject                   _CurrentRenderStackObject           = null;
        /// <summary>
        /// Target last handed to the device through SetRenderTarget; null means the back buffer.
        /// </summary>
        protected RenderTarget2D                    _CurrenRenderTarget                 = null;
        /// <summary>
        /// World-view-projection of the active level, or null for the default; DrawRenderList
        /// prefers it over WorldViewProjMatrix whenever it is set.
        /// </summary>
        protected Matrix?                           _CurrentRenderTargetWorldViewProj   = null;

        /// <summary>
        /// Window size recorded by SetClientWindowSize; zero means no size has been recorded yet.
        /// </summary>
        protected int                               _LastWindowWidth                    = 0;
        protected int                               _LastWindowHeight                   = 0;
   
        //public attributes        
        public GameScreenCollection                 GameScreens                         = null;

        private IServiceProvider                    _GlobalServiceContainer             = null;
        private IServiceProvider                    _LocalServiceContainer              = null;
        
        /// <summary>
        /// Set in SetupEngine before the root screens are built; until then the DisplayRotation
        /// setter returns at once and screenshot saving refuses to run.
        /// </summary>
        public bool                                 IsInitialized                       = false;
        
        public GameServiceContainer                 _Services                           = null;
        
        /// <summary>
        /// Taken from the local service container in SetupEngine and exposed through
        /// RENRORIXSystemEventNotify.
        /// </summary>
        protected IMCPSystemEventNotify             _RENRORIXEventNotify                     = null;

        protected IMCPContentMgr                    _GlobalContentMgr                   = null;        
        
        /// <summary>
        /// Content manager passed to the constructor; the global content manager built in
        /// SetupEngine is a separate object.
        /// </summary>
        protected Microsoft.Xna.Framework.Content.ContentManager _CM                                 = null;

        protected DataStore                         _DataStore                          = null;
	
		public GameWindow							XNAWindow							= null;

        
        /// <summary>
        /// Screen containing all game screens.  This is the parent to all screens.
        /// </summary>
        public GameScreen                        BackgroundScreen                    = null;

        /// <summary>
        /// Screen implying game focus.
        /// </summary>
        public GameScreen                        MainAppScreen                       = null;

        /// <summary>
        /// Flag indicating whether a game screen has lost focus.
        /// </summary>
        public bool                                 LostFocus                           = false;

        /// <summary>
        /// Flag indicating whether user input will be handled.
        /// </summary>
        public bool                                 InputDisabled                       = false;

        /// <summary>
        /// First screen used by the application.  All screens should be created with this screen as their parent by default.
        /// </summary>
        public GameScreen                        DefaultScreen                       = null;

        /// <summary>
        /// Screen containing all user interface based game screens
        /// </summary>
        public GameScreen                        UserInterfaceScreen                 = null;

		/// <summary>
		/// Manages user input for keyboard, mouse, and touch interaction with the game.
		/// </summary>
        public UserInputMgr                         InputMgr                            = null;
       
        
        /// <summary>
        /// The three screen matrices are rebuilt together by the DisplayRotation setter and
        /// combined into ScreenMatrix.
        /// </summary>
        public Matrix                               ScreenTranslationMatrix;
        public Matrix                               ScreenRotationMatrix;
        /// <summary>
        /// Orthographic projection of native game coordinates; built in SetupEngine and rebuilt by
        /// ResetProjectionMatrix.
        /// </summary>
        public Matrix                               ProjectionMatrix;
        public Matrix                               WorldMatrix;
        /// <summary>
        /// Flips Y and Z so that game coordinates with Y growing downward land the right way up in
        /// the projection.
        /// </summary>
        public Matrix                               ViewMatrix;
        /// <summary>
        /// World times View times Projection; the default value loaded into the shared effects when
        /// no render-target matrix is active.
        /// </summary>
        public Matrix                               WorldViewProjMatrix;
        
        /// <summary>
        /// When true, both screen scales are set to the smaller of the two so the native aspect
        /// ratio survives, and the image is centred in the window.
        /// </summary>
        protected bool                              _ConstrainScreenProportions         = false;
        protected Display                           _Display                            = null;

		/// <summary>
		/// Reported through MaxScreenWidth and MaxScreenHeight.
		/// </summary>
		private const int   MAXSCREENWIDTH  = 8192; // 1024 * 8
        private const int   MAXSCREENHEIGHT = 8192; // 1024 * 8

        /// <summary>
        /// Scale part of ScreenMatrix; its diagonal reciprocals feed the mouse input mapping.
        /// </summary>
        public Matrix       ScreenScaleMatrix       = Matrix.Identity;
        /// <summary>
        /// Native game size; starting at 1 by 1 keeps the divisions in the DisplayRotation setter
        /// finite before a real size is known.
        /// </summary>
        public Rectangle    NativeGameScreenDimensions = new Rectangle(0, 0, 1, 1);
        
        /// <summary>
        /// Inverse of the UI panel chain times the screen-to-local scale and translation;
        /// ScreenToLocalCoord uses it for components without a panel.
        /// </summary>
        private Matrix      _ScreenToLocalMatrix    = Matrix.Identity;
        /// <summary>
        /// Window pixels per native unit along X, with the native axes swapped for 90 and 270
        /// degree rotations.
        /// </summary>
        public float        ScaleWidth              = 1.0F;
        public float        ScaleHeight             = 1.0F;
        /// <summary>
        /// Rotation, then scale, then translation; maps native game coordinates to window pixels.
        /// </summary>
        public Matrix       ScreenMatrix            = Matrix.Identity;

        //Display rotation events to link to other components
        //parameters -- intended width x height
        public delegate void ScreenDimensionsChangedDelegate(uint width, uint height);
        /// <summary>
        /// Raised with the native game size after that size or the screen configuration changes.
        /// </summary>
        public ScreenDimensionsChangedDelegate ScreenDimensionsChanged;

        /// <summary>
        /// Blends color as source times source alpha plus destination times one minus source alpha;
        /// alpha adds source alpha times source alpha to the destination alpha.
        /// </summary>
        protected static BlendState                 _CurrentBlendState;
        protected static SamplerState               _CurrentSamplerState;
        /// <summary>
        /// Opaque blending for objects flagged DoNotBlend.
        /// </summary>
        protected static BlendState                 _DoNotBlendState;

        /// <summary>
        /// When set, Draw resets every sorted screen's already-drawn flags before drawing; both
        /// capture paths set it.
        /// </summary>
        protected bool                              _ResetAlreadyDrawnFlags             = false;
        /// <summary>
        /// Set by CaptureScreenShot; Draw clears it before its nested redraw so the redraw does not
        /// start another capture.
        /// </summary>
        protected bool                              _CaptureNextAndSaveFlag             = false;
        /// <summary>
        /// Set by SetScreenCaptureFlag; Draw clears it before redrawing, and the result stays in
        /// _LastScreenCapTexture.
        /// </summary>
        protected bool                              _CaptureNextFlag                    = false;
        /// <summary>
        /// Holds the capture render target; while a capture is drawn, matching it lets panel
        /// transforms still include ScreenMatrix, as for the back buffer.
        /// </summary>
        protected Texture2D                         _LastScreenCapTexture               = null;
        /// <summary>
        /// Non-null only while a capture frame is being drawn; RenderingToRenderTarget does not
        /// count it as a render target.
        /// </summary>
        protected RenderTarget2D                    _CurrentScreenCapRT                 = null;
        /// <summary>
        /// True only while the nested capture Draw runs; exposed as CurrentlyRenderingScreenCap.
        /// </summary>
        protected bool                              _CurrentlyRenderingScreenCap        = false;
        /// <summary>
        /// Target file of the pending save capture.
        /// </summary>
        protected string                            _CaptureFileName                    = string.Empty;
        /// <summary>
        /// Replaced by each Update and Draw call and returned by CurrentGameTime.
        /// </summary>
        protected GameTime                          _GameTime                           = new GameTime();
        /// <summary>
        /// Four-vertex buffer reused by DrawStencilCutout so the stencil quad needs no allocation
        /// per screen.
        /// </summary>
        protected VertexPositionColor[]             _StencilVertices                    = new VertexPositionColor[4];

        public ClearRestartStateInfoDelegate        OnClearRestartStateInfo;

        #endregion

        #region private members  

        /// <summary>
        /// Window whose size and orientation events SetupEngine attaches to; ClearWindow sets it to
        /// null, after which window sizes read as 0.
        /// </summary>
        private GameWindow                          _GameWindow                         = null;

		/// <summary>
		/// Delegate that handles client window size changes.
		/// </summary>
        protected DisplaySizeChangedDelegate        _DisplaySizeChanged                 = null;
        /// <summary>
        /// Current display rotation.
        /// </summary>
		protected DisplayRotationAngles             _DisplayRotation;
        /// <summary>
        /// Flag allowing pend display rotation changes
        /// </summary>
        private bool                                _PendingRotationChange              = false;

        /// <summary>
        /// Set when the device never applied a requested rotation change.
        /// </summary>
        private bool                                _DeviceCannotRotate                 = false;

        /// <summary>
        /// Number of Update frames a rotation may take before the device is marked as unable to
        /// rotate; _RotationTimeOut is reset to this value after each applied change.
        /// </summary>
        private int                                 _RotationTimeOutReset               = 30;
        private int                                 _RotationTimeOut                    = 30;
	
		/// <summary>
		/// Stack of the render states that were pushed.
		/// </summary>
        protected Stack<DrawStackObject>             _RenderStack                       = new Stack<DrawStackObject>();

		#endregion

        #region public members

        /// <summary>
        /// Stencil testing on with reference 1, compare LessEqual and keep on pass, depth testing
        /// off; Draw clears the stencil buffer to 1 every frame.
        /// </summary>
        protected DepthStencilState                 _DefaultDepthStencilState           = new DepthStencilState();
    
        #endregion

        #region public properties
        /// <summary>
        /// Returns a fresh clone on each call, so parameter and technique changes made by the
        /// caller do not reach the engine's own copy.
        /// </summary>
        public Effect                               DefaultEffects { get { return _ZalvaTroEffects.Clone(); } }
        public RasterizerState                      DefaultRasterizerState { get { return _DefaultRasterizerState; } }

        /// <summary>
        /// The 8191 by 8191 rectangle after SetupEngine, empty before.
        /// </summary>
        public Rectangle                            NoScissorRect { get { return _DefaultScissorRect; } }
        /// <summary>
        /// Same as WorldViewProjMatrix; PushRenderStack uses it for the DefaultWorldViewProj
        /// option.
        /// </summary>
        public Matrix                               DefaultWorldViewProj { get { return WorldViewProjMatrix; } }
        #endregion

        #region public methods

        /// <summary>
        /// Call this method to add a render target to the render stack. Subsequent rendering will be
        /// done directly to the indicated render target, until it is removed from the stack via the
        /// PopRenderStack method below.
        /// </summary>
        /// <param name="targetOptions"></param>
        /// <param name="renderTarget"></param>
        /// <param name="scissorRectOptions"></param>
        /// <param name="scissorRect"></param>
        /// <param name="worldViewProjOptions"></param>
        /// <param name="worldViewProj"></param>
        /// <returns></returns>
        public int PushRenderStack(DrawStackObject.RenderTargetOptions       targetOptions,     RenderTarget2D renderTarget,
                                   DrawStackObject.ScissorRectOptions        scissorRectOptions,Rectangle? scissorRect = null,
                                   DrawStackObject.WorldViewProjOptions      worldViewProjOptions = DrawStackObject.WorldViewProjOptions.DefaultWorldViewProj, Matrix? worldViewProj = null)
        {
            // Stays null for the NoRenderTarget option, which sends output to the back buffer.
            RenderTarget2D newRenderTarget          = null;
            // Used unless the options ask for another matrix; a New request with a null matrix
            // keeps this default.
            Matrix newWorldViewProj                 = DefaultWorldViewProj;
            Rectangle newScissorRectangle           = NoScissorRect;
            // Filled by the Intersects call below to decide whether the requested rectangle
            // overlaps the current one.
            bool doesIntersect                      = false;
            // Fallback for the New option when the rectangles do not overlap: a one-pixel
            // rectangle at the origin, which clips almost all drawing.
            Rectangle intersectRectangle            = new Rectangle(0,0,1,1);
            // Requires the base stack level from SetupEngine; a null current level throws here.
            Rectangle currentScissorRectangle       = _CurrentRenderStackObject.ScissorRect;
            
            //Register the current Stack Object with the stack.
            _RenderStack.Push(_CurrentRenderStackObject);

            //Mark nes Scissor Rectangle
            switch (scissorRectOptions)
            {
                // The requested rectangle is clipped to the current one, so a nested level never
                // draws outside its parent; a null request starts from NoScissorRect and so yields
                // the current rectangle.
                case DrawStackObject.ScissorRectOptions.New:
                    if (scissorRect != null)
                    {
                        newScissorRectangle = (Rectangle)scissorRect;
                    }

                    //Check to see if the current scissor rectangle intersects the new one.
                    currentScissorRectangle.Intersects(ref newScissorRectangle, out doesIntersect);
                    // For example, current (0,0,800,600) and requested (700,500,200,200) give
                    // (700,500,100,100); a requested (900,700,10,10) does not overlap and yields
                    // (0,0,1,1).
                    if (doesIntersect)
                    {
                        intersectRectangle = Rectangle.Intersect(newScissorRectangle, currentScissorRectangle);
                    }

                    // Assigned in both cases, so a non-overlapping request always ends as the
                    // one-pixel fallback.
                    newScissorRectangle = intersectRectangle;
                    break;

                // Inherits the parent level's rectangle unchanged.
                case DrawStackObject.ScissorRectOptions.Same:
                    newScissorRectangle = currentScissorRectangle;
                    break;

                // Drops clipping for this level, even if the parent level clipped.
                case DrawStackObject.ScissorRectOptions.NoScissorRect:
                    newScissorRectangle = NoScissorRect;
                    break;
            }

            //Set the scissor rect on the drawing device
            GraphicsDevice.ScissorRectangle = newScissorRectangle;

            //Mark new world view projection
            switch (worldViewProjOptions)
            {
                // Ignores the worldViewProj argument.
                case DrawStackObject.WorldViewProjOptions.DefaultWorldViewProj:
                    newWorldViewProj = DefaultWorldViewProj;
                    break;

                // A null matrix leaves the default in place.
                case DrawStackObject.WorldViewProjOptions.New:
                    if (worldViewProj != null)
                    {
                        newWorldViewProj = (Matrix)worldViewProj;
                    }
                    break;

                // Inherits the parent level's matrix.
                case DrawStackObject.WorldViewProjOptions.Same:
                    newWorldViewProj = _CurrentRenderStackObject.WorldViewProj;
                    break;
            }

            //this is to handle setting the render target
            switch (targetOptions)
            {
                // The given target is used as is; passing null here also sends output to the back
                // buffer.
                case DrawStackObject.RenderTargetOptions.New:
                    newRenderTarget = renderTarget;
                    break;

                // Reuses the parent level's target, whether that is a render target or the back
                // buffer.
                case DrawStackObject.RenderTargetOptions.Same:
                    newRenderTarget = _CurrentRenderStackObject.RenderTarget;
                    break;

                // Leaves newRenderTarget null, so the renderTarget argument is ignored and output
                // goes to the back buffer.
                case DrawStackObject.RenderTargetOptions.NoRenderTarget:
                    break;
            }

            // Switches the device target and loads the chosen matrix into the shared effects
            // before the level is recorded.
            SetRenderTarget(newRenderTarget, newWorldViewProj);
            // The new level starts with an empty render list and stores the final, clipped scissor
            // rectangle, which PopRenderStack restores to the level below.
            DrawStackObject newStackObject  = new DrawStackObject(targetOptions, newRenderTarget, scissorRectOptions, newScissorRectangle, worldViewProjOptions, newWorldViewProj);

            //assign the current render stack object.
            _CurrentRenderStackObject       = newStackObject;

            //return the current stack number
            return _RenderStack.Count();            
        }

        /// <summary>
        /// Pops the top-most render target off the render target stack. The previous render target will
        /// become the current render target. If there are no additional render targets on the stack,
        /// the entire scene will be rendered to the back buffer.
        /// </summary>
        public int PopRenderStack()
        {
            // Restores the level saved by the matching push; Stack.Pop throws
            // InvalidOperationException on an empty stack, so an unpaired pop fails, and objects
            // still queued in the discarded level are dropped.
            _CurrentRenderStackObject = _RenderStack.Pop();
            // Puts the restored level's target and matrix back on the device and into the shared
            // effects.
            SetRenderTarget(_CurrentRenderStackObject.RenderTarget, _CurrentRenderStackObject.WorldViewProj);

            //Set screen Scissor rect to the new scissor rect for the previous state.
            GraphicsDevice.ScissorRectangle     = _CurrentRenderStackObject.ScissorRect;

            // Number of saved levels left; 0 means the base level is active again.
            return _RenderStack.Count;
        }

        /// <summary>
        /// Returns the current target being rendered to.
        /// </summary>
        /// <returns></returns>
        public RenderTarget2D GetRenderTarget()
        {
            return _CurrenRenderTarget;
        }

        /// <summary>
        /// Returns true if the program is currently rendering the frame to a RenderTarget.
        /// </summary>
        /// <returns></returns>
        public bool RenderingToRenderTarget()
        {
            // The capture target is excluded, so drawing a screenshot frame is treated like
            // drawing to the screen.
            if(_CurrenRenderTarget != null && _CurrenRenderTarget != _CurrentScreenCapRT)
            {
                return true;
            }
            else
            {
                return false;
            }
        }        

        /// <summary>
        /// This switches the render target and pushes the matching world-view-projection into the
        /// default sprite, rect, text and ZalvaTro effects. It returns false instead of throwing if the
        /// device rejects the target.
        /// </summary>
        protected bool SetRenderTarget(RenderTarget2D newTarget, Matrix? rtWorldViewProj)
        {
            try
            {
                // Skips the device call when both the current and the new target are null, because
                // output already goes to the back buffer.
                if(_CurrenRenderTarget != null || newTarget != null)
                {
                    GraphicsDevice.SetRenderTarget(newTarget);
                    _CurrenRenderTarget = newTarget;
                }
                // Remembered so DrawRenderList can load the same matrix into per-object shaders.
                _CurrentRenderTargetWorldViewProj = rtWorldViewProj;

                // A null matrix restores the default into the four cached parameters; the ellipse
                // effects are not touched here because DrawRenderList sets their matrix before
                // each ellipse.
                if (rtWorldViewProj == null)
                {
                    _DefaultSpriteWVPParam.SetValue(WorldViewProjMatrix);
                    _DefaultRectWVPParam.SetValue(WorldViewProjMatrix);
                    _DefaultTextWVPParam.SetValue(WorldViewProjMatrix);
                    _ZalvaTroWVPParam.SetValue(WorldViewProjMatrix);
                }
                else
                {
                    _DefaultSpriteWVPParam.SetValue((Matrix)(rtWorldViewProj));
                    _DefaultRectWVPParam.SetValue((Matrix)(rtWorldViewProj));
                    _DefaultTextWVPParam.SetValue((Matrix)(rtWorldViewProj));
                    _ZalvaTroWVPParam.SetValue((Matrix)(rtWorldViewProj));
                }

                // Reached only when the device accepted the target and all four parameters were
                // written.
                return true;
            }
            catch (Exception exc)
            {
                // Any exception yields false; fields updated before the failure keep their new
                // values.
                return false;
            }            
        }

        /// <summary>
        /// Unlike the overload above, this always calls the device and reports the previous target
        /// and matrix, so the caller can restore them; it loads the default matrix only when the
        /// new target is null.
        /// </summary>
        protected bool SetRenderTarget(RenderTarget2D newTarget, Matrix? renderTargetWoldViewProj,  out RenderTarget2D oldTarget, out Matrix? oldRenderTargetWorldViewProj)
        {
            try
            {
                oldTarget                         = _CurrenRenderTarget;
                oldRenderTargetWorldViewProj      = _CurrentRenderTargetWorldViewProj;

                GraphicsDevice.SetRenderTarget(newTarget);
                _CurrenRenderTarget               = newTarget;
                _CurrentRenderTargetWorldViewProj = renderTargetWoldViewProj;

                if (_CurrenRenderTarget == null)
                {
                    _DefaultSpriteWVPParam.SetValue(WorldViewProjMatrix);
                    _DefaultRectWVPParam.SetValue(WorldViewProjMatrix);
                    _DefaultTextWVPParam.SetValue(WorldViewProjMatrix);
                    _ZalvaTroWVPParam.SetValue(WorldViewProjMatrix);
                }

                return true;
            }
            catch (Exception exc)
            {
                // On failure the outputs are null and the shared effects fall back to the default
                // matrix.
                oldTarget = null;
                oldRenderTargetWorldViewProj = null;
                _DefaultSpriteWVPParam.SetValue(WorldViewProjMatrix);
                _DefaultRectWVPParam.SetValue(WorldViewProjMatrix);
                _DefaultTextWVPParam.SetValue(WorldViewProjMatrix);
                _ZalvaTroWVPParam.SetValue(WorldViewProjMatrix);
                return false;
            }
        }

        public void RestoreDefaultRasterizerState()
        {
            // Needed after code that installed another rasterizer state, since scissor testing
            // depends on the default one.
            GraphicsDevice.RasterizerState = _DefaultRasterizerState;
        }

        /// <summary>
        /// This method restores the samplerstate of the game engine.  Some shaders do not reset the sampler state
        /// to point sampling, which makes the textures blur.  This call makes sure the default sampler state is restored.
        /// </summary>
        public void RestoreSamplerState()
        {
            // Only sampler slot 0 is restored.
            GraphicsDevice.SamplerStates[0] = _DefaultSamplerState;
        }

        #endregion

        /// <summary>
        /// Destructs the object
        /// </summary>
        ~RENRORIXGameEngine()
        {
			// The finalizer only drops the restart-state handlers; it releases no graphics
			// resources.
			OnClearRestartStateInfo = null;
        }

        #region engine properties

        /// <summary>
        /// Current width of the game window client area, or 0 if it is not available.
        /// </summary>
        protected int _WindowWidth
        {
            get
            {
                // No window, for example after ClearWindow, reads as width 0.
                if (_GameWindow == null)
                {
                    return 0;
                }

                // Any exception while reading the bounds also yields 0, and the DisplayRotation
                // setter then falls back to a scale of 1.
                try
                {
                    return _GameWindow.ClientBounds.Width;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Current height of the game window client area, or 0 if it is not available.
        /// </summary>
        protected int _WindowHeight
        {
            get
            {
                // Same fallbacks as _WindowWidth: no window or an exception gives 0.
                if (_GameWindow == null)
                {
                    return 0;
                }

                try
                {
                    return _GameWindow.ClientBounds.Height;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public IServiceProvider RENRORIXGlobalServiceProvider
        {
            get
            {
                return _GlobalServiceContainer;
            }
        }

        public IServiceProvider RENRORIXLocalServiceProvider
        {
            get
            {
                return _LocalServiceContainer;
            }
        }

        public ILog DebugLogger
        {
            get
            {
                return _DebugLogger;
            }
        }

        public ILogWriter_ProofOfPlay ProofOfPlayLogger
        {
            get
            {
                // Looked up on first use; when the lookup fails nothing is cached, so every later
                // access looks again and logs the error again.
                if (_ProfOfPlayLogger == null)
                {
                    _ProfOfPlayLogger = RENRORIXGlobalServiceProvider.GetService(typeof(ILogWriter_ProofOfPlay)) as ILogWriter_ProofOfPlay;
                    if (_ProfOfPlayLogger == null)
                    {
                        DebugLogger.Error("Unable to retrive Proof of Play logger, and some content item is attempting to use it.");
                    }
                }
                return _ProfOfPlayLogger;
            }
        }

        /// <summary>
        /// Static logger shared by all instances, set in the constructor.
        /// </summary>
        public ILog AuditLogger
        {
            get
            {
                return _AuditLogger;
            }
        }

        public GameTime CurrentGameTime
        {
            get
            {
                return _GameTime;
            }
        }

        public GameServiceContainer GameServices
        {
            get
            {
                return _Services;
            }
        }

        public IMCPSystemEventNotify RENRORIXSystemEventNotify
        {
            get
            {
                return _RENRORIXEventNotify;
            }
        }

        public IMCPContentMgr GlobalContentMgr
        {
            get
            {
                return _GlobalContentMgr;
            }
        }

        public IDataStore LocalDataStore
        {
            get
            {
                return _DataStore;
            }
        }

        /// <summary>
        /// When set, the native game screen keeps its aspect ratio on the display.
        /// </summary>
        public bool ConstrainScreenProportions
        {
            get
            {
                return _ConstrainScreenProportions;
            }
            set
            {
                // Reassigning DisplayRotation reruns its setter, so the scale, translation and
                // input matrices pick up the new setting at once.
                _ConstrainScreenProportions = value;
                DisplayRotation = _DisplayRotation;
            }
        }

        public GraphicsDevice GraphicsDevice
        {
            get
            {
                return _GraphicsDevice;
            }
        }

        public Display Display
        {
            get
            {
                return _Display;
            }
        }

        public int MaxScreenWidth
        {
            get
            {
                return MAXSCREENWIDTH;
            }
        }

        public int MaxScreenHeight
        {
            get
            {
                return MAXSCREENHEIGHT;
            }
        }

        public int DisplayDPI
        {
            get
            {
                // Density read from the Android application context; cast to int.
                return (int)Game.Activity.ApplicationContext.Resources.DisplayMetrics.DensityDpi;
            }
        }

        public void SetNativeGameScreenDimensions(uint width, uint height)
        {
            // The uint values are cast to int, so values above int.MaxValue wrap to negative
            // widths.
            NativeGameScreenDimensions.Width = (int)width;
            NativeGameScreenDimensions.Height = (int)height;

            // Recomputes the screen matrices for the new size before listeners are told about it.
            DisplayRotation = _DisplayRotation;

            // Listeners receive the size as passed in.
            ScreenDimensionsChanged?.Invoke(width, height);
        }

        public void GetNativeGameScreenDimensions(out int width, out int height)
        {
            width = NativeGameScreenDimensions.Width;
            height = NativeGameScreenDimensions.Height;
        }

        public int NativeGameScreenWidth
        {
            get
            {
                return NativeGameScreenDimensions.Width;
            }
        }

        public int NativeGameScreenHeight
        {
            get
            {
                return NativeGameScreenDimensions.Height;
            }
        }

        /// <summary>
        /// Converts a screen coordinate into the local coordinate space of a component.
        /// </summary>
        public Vector2 ScreenToLocalCoord(IMCPGameComponent sc, Vector2 screenCoord)
        {
            Vector3 localCoord;
            ScreenComponent component = sc as ScreenComponent;
            // A component with a panel maps through its own panel matrix, then each ancestor's,
            // then ScreenMatrix; inverting that product maps a screen point back into the
            // component's space.
            if (component != null && component.Panel != null)
            {
                Matrix concatenatedMatrix = component.Panel.PanelMatrix;
                for (PanelScaler parentPanel = component.Panel.ParentScaler; parentPanel != null; parentPanel = parentPanel.ParentScaler)
                {
                    concatenatedMatrix *= parentPanel.PanelMatrix;
                }
                concatenatedMatrix *= ScreenMatrix;
                concatenatedMatrix = Matrix.Invert(concatenatedMatrix);
                localCoord = Vector3.Transform(new Vector3(screenCoord.X, screenCoord.Y, 0F), concatenatedMatrix);
            }
            else
            {
                // Components without a panel use _ScreenToLocalMatrix, which the DisplayRotation
                // setter builds from the UI screen's panel chain.
                localCoord = Vector3.Transform(new Vector3(screenCoord.X, screenCoord.Y, 0F), _ScreenToLocalMatrix);
            }

            // The result is truncated toward zero, so (10.7, -3.2) becomes (10, -3).
            return new Vector2((int)localCoord.X, (int)localCoord.Y);
        }

        /// <summary>
        /// Requests that the next frame is captured and saved to the given file.
        /// </summary>
        public void CaptureScreenShot(string fileNameWithPath)
        {
            // The request is served at the end of the next Draw, which draws the frame into a
            // render target, writes it as PNG to the given path and triggers the screenshot event.
            lock (_CaptureFileName)
            {
                _CaptureFileName = fileNameWithPath;
                _CaptureNextAndSaveFlag = true;
            }
        }

        public void SetScreenCaptureFlag()
        {
            // The next Draw redraws the frame into a render target and keeps it as
            // ScreenCapTexture until ClearScreenCapTexture.
            _CaptureNextFlag = true;
        }

        public bool GetScreenCaptureFlag()
        {
            return _CaptureNextFlag;
        }

        public void ClearScreenCapTexture()
        {
            // Disposes the captured texture, so references obtained earlier from ScreenCapTexture
            // become unusable.
            _LastScreenCapTexture?.Dispose();
            _CaptureNextFlag = false;
            _LastScreenCapTexture = null;
        }

        public Texture2D ScreenCapTexture
        {
            get
            {
                return _LastScreenCapTexture;
            }
        }

        public GameWindow GameWindow
        {
            get
            {
                return _GameWindow;
            }
        }

        public void ClearWindow()
        {
            // From here on the window size reads as 0 and no more window events are used.
            _GameWindow = null;
        }

        #endregion

        #region public events

        public void AddDisplaySizeChangedHandler(DisplaySizeChangedDelegate displaySizeHandler)
        {
            // A null handler is ignored rather than added.
            if (displaySizeHandler != null) 
                _DisplaySizeChanged += displaySizeHandler;
        }

        public void RemoveDisplaySizeChangedHandler(DisplaySizeChangedDelegate displaySizeHandler)
        {
            // Removing from an empty delegate or removing null is skipped.
            if ((_DisplaySizeChanged != null) && (displaySizeHandler != null))
                _DisplaySizeChanged -= displaySizeHandler;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Called when the game client screen is resized for whatever reason in the OS.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _GameWindow_ClientSizeChanged(object sender, EventArgs e)
        {
            DisplayOrientation orientation = DisplayOrientation.Default;
            // When the activity is not driven by the sensor, the orientation name follows
            // Display.Rotation: 0 landscape-left, 1 portrait-down, 2 landscape-right, 3 portrait,
            // anything else Default.
            if (Game.Activity.RequestedOrientation != Android.Content.PM.ScreenOrientation.Sensor)
            {
                switch (Display.Rotation)
                {
                    default:
                        orientation = DisplayOrientation.Default;
                        break;

                    case 0:
                        orientation = DisplayOrientation.LandscapeLeft;
                        break;

                    case 1:
                        orientation = DisplayOrientation.PortraitDown;
                        break;

                    case 2:
                        orientation = DisplayOrientation.LandscapeRight;
                        break;

                    case 3:
                        orientation = DisplayOrientation.Portrait;
                        break;
                }
            }
            else
            {
                AndroidGameWindow window = sender as AndroidGameWindow;
                if (window != null)
                {
                    // Under sensor control the window itself reports its current orientation;
                    // other senders leave Default.
                    orientation = window.CurrentOrientation;
                }
            }

            // The projection is rebuilt for the new client size before anything reads it.
            SetClientWindowSize(_WindowWidth, _WindowHeight);

            // Publishes the orientation name so other components can read it from the variable
            // container.
            _VariableContainer.AddorUpdateVariable("_orientation", orientation.ToString());

            // Reruns the rotation setter so scale and translation follow the new window size.
            DisplayRotation = _DisplayRotation;
        }

        #endregion
        
        #region protected methods      

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parenDataStore">Owning object</param>
        /// <param name="cm"></param>
        /// <param name="services"></param>
        /// <param name="localServiceContainer"></param>
        /// <param name="globalServiceContainer"></param>
        /// <param name="gameWindow"></param>
        public RENRORIXGameEngine(DataStore                  parenDataStore,
                             Microsoft.Xna.Framework.Content.ContentManager cm,
                             GameServiceContainer       services,
                             RENRORIXServiceContainer        localServiceContainer,
                             RENRORIXServiceContainer        globalServiceContainer,
                             GameWindow                 gameWindow) : base()
        {         
			// Needed before SetupEngine, which attaches handlers to this window.
			_GameWindow	= gameWindow;
            // Both loggers are static, so constructing a second engine replaces them for all
            // instances.
            _DebugLogger    = CommonShared.MiscUtilityFunctions.GetLogger("DebugLog");
            _AuditLogger    = CommonShared.MiscUtilityFunctions.GetLogger("AuditLogger");

            _DataStore = parenDataStore;

            _Services = services;
            _LocalServiceContainer  = localServiceContainer;
            _GlobalServiceContainer = globalServiceContainer;
            _CM = cm;   

            // The collection is created here but filled by the root screens in SetupEngine and by
            // AddGameScreen.
            GameScreens = new GameScreenCollection(this);

            //These things only need to be set up once.  They're static, so we'll test to see if they haven't been set
            if (_CurrentBlendState == null)
            {
                //Setup the default blend state for the program.
                _CurrentBlendState = new BlendState();
                // Color and alpha use different destination factors: color becomes src times
                // srcAlpha plus dst times (1 minus srcAlpha), alpha becomes srcAlpha squared plus
                // dstAlpha; for srcAlpha 0.5, half of each color is kept.
                _CurrentBlendState.AlphaBlendFunction = BlendFunction.Add;
                _CurrentBlendState.ColorSourceBlend = Blend.SourceAlpha;
                _CurrentBlendState.AlphaSourceBlend = Blend.SourceAlpha;
                _CurrentBlendState.AlphaDestinationBlend = Blend.One;
                _CurrentBlendState.ColorDestinationBlend = Blend.InverseSourceAlpha;
            }

            // Created once per process, like the other static states.
            if (_DoNotBlendState == null)
            {
                //This is the blend state for items that don't blend with other items. This causes an expensive flush
                //and should only be used sparingly.
                _DoNotBlendState = BlendState.Opaque;
            }

            if (_CurrentSamplerState == null)
            {
                //Setup the default sampler state for the program
                _CurrentSamplerState                        = new SamplerState();
                // Clamping on both axes stops textures from wrapping at their edges.
                _CurrentSamplerState.AddressU               = TextureAddressMode.Clamp;
                _CurrentSamplerState.AddressV               = TextureAddressMode.Clamp;
                _CurrentSamplerState.Filter                 = TextureFilter.Anisotropic;
                _CurrentSamplerState.MipMapLevelOfDetailBias = 0.0f;
                _CurrentSamplerState.MaxMipLevel = 0;
            }

            // Without a global container the engine is neither registered as IMCPGameEngine nor
            // subscribed to the screenshot event.
            if (globalServiceContainer != null)
            {
                globalServiceContainer.AddService(typeof(IMCPGameEngine), this);

                IMCPSystemEventNotify eventNotification = globalServiceContainer.GetService<IMCPSystemEventNotify>();
                // When no notifier is registered, the event field stays null and the screenshot
                // path skips triggering it.
                eventNotification?.Subscribe("ScreenShotCapturedEvent", out _ScreenShotCapturedCheckEvent);      
            }
        }

        /// <summary>
        /// This method sets up the main rendering objects for a game project.
        /// </summary>        
        public void SetupEngine(GraphicsDevice device, GameServiceContainer gameServices, Display display, int windowWidth, int windowHeight, string contentroot, Assembly globalContentAssembly)
        {
            // Must be called once after the constructor; _GameWindow must be non-null, because
            // handlers are attached to it next.
            _Display = display;

            //attach to the GameWindow for the game
            _GameWindow.ClientSizeChanged += new EventHandler<EventArgs>(_GameWindow_ClientSizeChanged);

            //Attach to orientation change events
            _GameWindow.OrientationChanged += new EventHandler<EventArgs>(_GameWindow_OrientationChanged);

            // A root without a trailing slash gets one, so "assets" becomes "assets/"; a null root
            // becomes "./".
            if (contentroot != null)
            {
                //Make sure we have a trailing '/'
                if( contentroot.EndsWith("/") == false)
                {
                    contentroot += "/";
                }
            }
            else
            {
                contentroot = "./";
            }

            // The cast throws InvalidCastException if the container holds another type under this
            // key; a missing service leaves the field null.
            _RENRORIXEventNotify = (IMCPSystemEventNotify)_LocalServiceContainer.GetService(typeof(IMCPSystemEventNotify));

            _VariableContainer = (IVariableContainer)_GlobalServiceContainer.GetService(typeof(IVariableContainer));
            
            // The input manager must exist before the DisplayRotation setter runs, because the
            // setter stores the mouse translation matrix in it.
            InputMgr = new UserInputMgr(this);
            _GraphicsDevice = device;

            //create the default sprite platform
            _SpriteBatch = new SpriteBatch(GraphicsDevice);
          
            //Set content loading pathway
            gameServices.AddService(typeof(IMCPGameEngine), this);
            // Without a given assembly, content and resources come from the main application
            // assembly.
            if (globalContentAssembly == null)
            {
                _GlobalContentMgr = new RENRORIXContentMgr(GraphicsDevice, gameServices, _DebugLogger, CommonShared.MiscUtilityFunctions.MainAppAssembly, new ResourceManager("RENRORIXAndroid.Resources", CommonShared.MiscUtilityFunctions.MainAppAssembly)) { RootDirectory = contentroot, PreserveAssets = true };
            }
            else
            {
                _GlobalContentMgr = new RENRORIXContentMgr(GraphicsDevice, gameServices, _DebugLogger, globalContentAssembly, new ResourceManager("RENRORIXAndroid.Resources", globalContentAssembly)) { RootDirectory = contentroot, PreserveAssets = true };
            }

            //I'm assuming the game has done what it needed, and everything is ready to key. This needs to be done before screens are created.
            IsInitialized = true;

            //Set up the screens.
            //=====================================================================
            //=====================================================================
            
            //Background is just a static thing that holds all the screen together
            BackgroundScreen = new GameScreen(this, _GlobalContentMgr, "GameEngine.BackgroundScreen", null, 0, 0)
            {
                OverrideUpdateBlocked = true, OverrideDrawBlocked = true, OverrideInputBlocked = true, Initialized = true
            };
            // The background screen blocks nothing and overrides every block, so it is always
            // updated, drawn and given input.
            BackgroundScreen.Add();

            // The UI screen is built like the background screen but made visible at depth 0, so
            // interface screens stay active behind any blocking screen.
            UserInterfaceScreen = new GameScreen(this, _GlobalContentMgr, "GameEngine.UI Screen", null, 0, 0);
            UserInterfaceScreen.OverrideDrawBlocked = true;
            UserInterfaceScreen.OverrideUpdateBlocked = true;
            UserInterfaceScreen.OverrideInputBlocked = true;
            UserInterfaceScreen.BlocksDraw = false;
            UserInterfaceScreen.BlocksInput = false;
            UserInterfaceScreen.BlocksUpdate = false;
            UserInterfaceScreen.Depth = 0f;
            UserInterfaceScreen.Initialize();
            UserInterfaceScreen.Visible = true;
            UserInterfaceScreen.Add();

            //Root screen is the screen implying application focus.  This does not block input, update, or draw.
            MainAppScreen = new GameScreen(this, _GlobalContentMgr, "GameEngine.RootScreen", null, 0, 0);
            // The root screen does not override blocks, so a blocking screen in front of it
            // silences it.
            MainAppScreen.OverrideUpdateBlocked = false;
            MainAppScreen.OverrideDrawBlocked = false;
            MainAppScreen.OverrideInputBlocked = false;
            MainAppScreen.Initialized = true;
            // DefaultScreen must be set before the effect loads below, because they load through
            // it.
            DefaultScreen = MainAppScreen;
            // The ZalvaTro effect is loaded through DefaultScreen, so MainAppScreen must be assigned
            // first.
            _ZalvaTroEffects = GlobalContentMgr.Load<Effect>(DefaultScreen, "ZalvaTroEffects.xnb");
            // A white diffuse color leaves texture colors unmodulated.
            _ZalvaTroEffects.Parameters["DiffuseColor"].SetValue(Color.White.ToVector4());

            // Added after the effect is loaded, so the screen joins the collection with its effect
            // already available.
            MainAppScreen.Add();
            
            // The native size starts equal to the window size, giving a scale of 1 until
            // SetNativeGameScreenDimensions changes it.
            NativeGameScreenDimensions.Width = _WindowWidth;
            NativeGameScreenDimensions.Height = _WindowHeight;

            //Turn on blending for all game screens
            GraphicsDevice.BlendState = _CurrentBlendState;

            //turn on Multisample Anti-Aliasing.  We have to set a custom RasterizerState since we changed it to turn on scissor rect testing.
            _DefaultRasterizerState = new RasterizerState();
            _DefaultRasterizerState.CullMode = CullMode.CullCounterClockwiseFace;  //I'm pretty sure this is the default anyway
            _DefaultRasterizerState.MultiSampleAntiAlias = true;
            // Without scissor testing, the scissor rectangles set by the render stack would have
            // no effect.
            _DefaultRasterizerState.ScissorTestEnable = true;

            // Covers the largest supported screen size, so this rectangle acts as no clipping.
            _DefaultScissorRect = new Rectangle(0, 0, 8191, 8191);

            //Setting the rasterizer state back to what it should be.
            GraphicsDevice.RasterizerState = _DefaultRasterizerState;

            _DefaultSamplerState = new SamplerState();
            _DefaultSamplerState.AddressU = TextureAddressMode.Clamp;
            _DefaultSamplerState.AddressV = TextureAddressMode.Clamp;
            _DefaultSamplerState.Filter = TextureFilter.Anisotropic;
            _DefaultSamplerState.MipMapLevelOfDetailBias = 0.0f;
            _DefaultSamplerState.MaxMipLevel = 0;
            // Installed in slot 0 next and restored there by RestoreSamplerState.
            _DefaultSamplerState.FilterMode = TextureFilterMode.Comparison;
            //Restore to the new default.
            GraphicsDevice.SamplerStates[0] = _DefaultSamplerState;

            //Create the world view projection matrix for the whole screen
            ProjectionMatrix = Matrix.CreateOrthographicOffCenter(0, NativeGameScreenDimensions.Width, -NativeGameScreenDimensions.Height, 0, 0, 1);

            // Identity scale, so the world matrix changes nothing.
            WorldMatrix = Matrix.CreateScale(1.0f, 1.0f, 1.0f);
            // Y and Z are negated; a point at Y 100 becomes Y -100, which lies inside the
            // projection's range of minus height to 0.
            ViewMatrix = new Matrix(1.0f, 0.0f, 0.0f, 0.0f,
                                     0.0f, -1.0f, 0.0f, 0.0f,
                                     0.0f, 0.0f, -1.0f, 0.0f,
                                     0.0f, 0.0f, 0.0f, 1.0f);

            Matrix.Multiply(ref WorldMatrix, ref ViewMatrix, out Matrix worldview);
            // Near 0 and far 1 with Z negated twice leave depth unchanged, so a layerDepth between
            // 0 and 1 stays inside the clip range.
            Matrix.Multiply(ref worldview, ref ProjectionMatrix, out WorldViewProjMatrix);
    
            // Base level of the render stack: back buffer, no scissor, default matrix;
            // PushRenderStack and the Draw*Object methods need it.
            _CurrentRenderStackObject = new DrawStackObject(DrawStackObject.RenderTargetOptions.NoRenderTarget, null, DrawStackObject.ScissorRectOptions.NoScissorRect, NoScissorRect, DrawStackObject.WorldViewProjOptions.DefaultWorldViewProj, WorldViewProjMatrix);

            //Set up the stencil shading variables
            _DefaultStencilEffects = new BasicEffect(GraphicsDevice);
            _DefaultStencilEffects.FogEnabled = false;
            _DefaultStencilEffects.TextureEnabled = false;
            _DefaultStencilEffects.VertexColorEnabled = true;
            _DefaultStencilEffects.Alpha = 1.0f;
            _DefaultStencilEffects.World = WorldMatrix;
            _DefaultStencilEffects.View = ViewMatrix;
            _DefaultStencilEffects.Projection = ProjectionMatrix;
            _DefaultStencilEffects.DiffuseColor = Vector3.One;
            _DefaultStencilEffects.AmbientLightColor = Vector3.One;

            // Stencil comparison is on and depth testing is off, so draw order alone decides what
            // ends up on top.
            _DefaultDepthStencilState.StencilEnable = true;
            _DefaultDepthStencilState.DepthBufferEnable = false;
            _DefaultDepthStencilState.DepthBufferWriteEnable = true;
            _DefaultDepthStencilState.DepthBufferFunction = CompareFunction.Never;
            _DefaultDepthStencilState.StencilFunction = CompareFunction.LessEqual;
            _DefaultDepthStencilState.StencilPass = StencilOperation.Keep;
            // Draw clears the stencil buffer to 1, matching this reference value.
            _DefaultDepthStencilState.ReferenceStencil = 1;
            // Installed as the device default; DrawRenderList reinstalls it for objects without
            // their own stencil state.
            GraphicsDevice.DepthStencilState = _DefaultDepthStencilState;


            //Set up the basic outline for the other effects
            _DefaultSpriteEffects = new BasicEffect(GraphicsDevice);
            _DefaultSpriteEffects.FogEnabled = false;
            _DefaultSpriteEffects.TextureEnabled = true;
            _DefaultSpriteEffects.VertexColorEnabled = true;
            _DefaultSpriteEffects.Alpha = 1.0f;
            _DefaultSpriteEffects.World = WorldMatrix;
            _DefaultSpriteEffects.View = ViewMatrix;
            _DefaultSpriteEffects.Projection = ProjectionMatrix;
            _DefaultSpriteEffects.DiffuseColor = Vector3.One;
            _DefaultSpriteEffects.AmbientLightColor = Vector3.One;
            // Set through the raw parameter because these BasicEffects are used with the combined
            // matrix below.
            _DefaultSpriteEffects.Parameters["EyePosition"].SetValue(new Vector3(1.0F, 1.0F, 1.0F));
            _DefaultSpriteWVPParam = _DefaultSpriteEffects.Parameters["WorldViewProj"];
            // Loaded once here; later changes come from SetRenderTarget, ResetProjectionMatrix and
            // DrawRenderList.
            _DefaultSpriteWVPParam.SetValue(WorldViewProjMatrix);
            _DefaultSpriteTextureParam = _DefaultSpriteEffects.Parameters["Texture"];

            _DefaultRectEffects = new BasicEffect(GraphicsDevice);
            _DefaultRectEffects.TextureEnabled = false;
            // Colors come from vertices only, with texturing and lighting off.
            _DefaultRectEffects.VertexColorEnabled = true;
            _DefaultRectEffects.Alpha = 1.0f;
            _DefaultRectEffects.LightingEnabled = false;
            _DefaultRectEffects.World = WorldMatrix;
            _DefaultRectEffects.View = ViewMatrix;
            _DefaultRectEffects.Projection = ProjectionMatrix;
            _DefaultRectEffects.DiffuseColor = Vector3.One;
            _DefaultRectEffects.AmbientLightColor = Vector3.One;
            _DefaultRectEffects.Parameters["EyePosition"].SetValue(new Vector3(1.0F, 1.0F, 1.0F));
            _DefaultRectWVPParam = _DefaultRectEffects.Parameters["WorldViewProj"];
            _DefaultRectWVPParam.SetValue(WorldViewProjMatrix);

            // The ellipse effects are clones, so switching their techniques does not change the
            // shared ZalvaTro effect or each other.
            _DefaultEllipseEffects = GlobalContentMgr.Load<Effect>(DefaultScreen, "ZalvaTroEffects.xnb").Clone();

            // Starts with the outline technique; DrawRenderList switches between outline and
            // filled per ellipse.
            _DefaultEllipseEffects.CurrentTechnique = _DefaultEllipseEffects.Techniques["Circle"];
            _DefaultEllipseEffects.Parameters["World"].SetValue(WorldMatrix);
            _DefaultEllipseEffects.Parameters["DiffuseColor"].SetValue(Vector4.One);
            _DefaultEllipseWVPParam = _DefaultEllipseEffects.Parameters["WorldViewProj"];
            _DefaultEllipseWVPParam.SetValue(WorldViewProjMatrix);
            _DefaultEllipseLineThicknessParam = _DefaultEllipseEffects.Parameters["LineThickness"];
            _DefaultEllipseWidthParam = _DefaultEllipseEffects.Parameters["TextureWidth"];
            _DefaultEllipseHeightParam = _DefaultEllipseEffects.Parameters["TextureHeight"];
            _DefaultEllipsePartialParam = _DefaultEllipseEffects.Parameters["PartialEllipse"];

            // A second independent clone, so the two ellipse effects never share technique or
            // parameter state.
            _DefaultPartialEllipseEffects = GlobalContentMgr.Load<Effect>(DefaultScreen, "ZalvaTroEffects.xnb").Clone();

            // Starts with the partial outline technique; DrawRenderList switches it per ellipse.
            _DefaultPartialEllipseEffects.CurrentTechnique = _DefaultPartialEllipseEffects.Techniques["QuarterCircle"];
            _DefaultPartialEllipseEffects.Parameters["World"].SetValue(WorldMatrix);
            _DefaultPartialEllipseEffects.Parameters["DiffuseColor"].SetValue(Vector4.One);
            _DefaultPartialEllipseWVPParam = _DefaultPartialEllipseEffects.Parameters["WorldViewProj"];
            _DefaultPartialEllipseWVPParam.SetValue(WorldViewProjMatrix);
            _DefaultPartialEllipseLineThicknessParam = _DefaultPartialEllipseEffects.Parameters["LineThickness"];
            _DefaultPartialEllipseWidthParam = _DefaultPartialEllipseEffects.Parameters["TextureWidth"];
            _DefaultPartialEllipseHeightParam = _DefaultPartialEllipseEffects.Parameters["TextureHeight"];
            _DefaultPartialEllipsePartialParam = _DefaultPartialEllipseEffects.Parameters["PartialEllipse"];

            _DefaultTextEffects = new BasicEffect(GraphicsDevice);
            // Textured and vertex-colored so glyph textures can be tinted per string.
            _DefaultTextEffects.TextureEnabled = true;
            _DefaultTextEffects.VertexColorEnabled = true;
            _DefaultTextEffects.Alpha = 1.0f;
            _DefaultTextEffects.LightingEnabled = false;
            _DefaultTextEffects.World = WorldMatrix;
            _DefaultTextEffects.View = ViewMatrix;
            _DefaultTextEffects.Projection = ProjectionMatrix;
            _DefaultTextEffects.AmbientLightColor = Vector3.One;
            _DefaultTextEffects.Parameters["EyePosition"].SetValue(new Vector3(1.0F, 1.0F, 1.0F));
            _DefaultTextWVPParam = _DefaultTextEffects.Parameters["WorldViewProj"];
            _DefaultTextWVPParam.SetValue(WorldViewProjMatrix);

            _Default3DEffects = new SkinnedEffect(GraphicsDevice);
            // Default lighting first, then the first directional light is set to white and
            // enabled.
            _Default3DEffects.EnableDefaultLighting();
            _Default3DEffects.DirectionalLight0.DiffuseColor = Vector3.One;
            _Default3DEffects.DirectionalLight0.Enabled = true;

            _ZalvaTroWVPParam = _ZalvaTroEffects.Parameters["WorldViewProj"];
            // Uses the default matrix, matching the base stack level.
            _ZalvaTroWVPParam.SetValue(WorldViewProjMatrix);

            // The setter reruns DisplayRotation; that works here because IsInitialized is already
            // true.
            ConstrainScreenProportions = display.ConstrainProportions;

            // Starts unrotated and builds all screen and input matrices for the current window.
            DisplayRotation = DisplayRotationAngles.ROTATE_0;
        }

        private void _GameWindow_OrientationChanged(object sender, EventArgs e)
        {
           // Orientation changes are handled exactly like size changes.
           _GameWindow_ClientSizeChanged(sender, e);
        }

        /// <summary>
        /// Called from window size changed events, or from the different rotation changes we have.
        /// This resets the project based on the width and height passed in.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void ResetProjectionMatrix(int width, int height)
        {   
            // The projection uses the given window size, with the same flipped-Y layout as in
            // SetupEngine.
            ProjectionMatrix = Matrix.CreateOrthographicOffCenter(0, width, -height, 0, 0, 1);

            Matrix worldview;
            Matrix.Multiply(ref WorldMatrix, ref ViewMatrix, out worldview);
            Matrix.Multiply(ref worldview, ref ProjectionMatrix, out WorldViewProjMatrix);

            // Reapplies the current rotation so screen scale and translation match the new size.
            DisplayRotation = _DisplayRotation;

            //Every refactor to the orthographic projection must reset every effect parameter
            _DefaultSpriteWVPParam.SetValue(WorldViewProjMatrix);
            // Only the sprite, rect, text and shared effects are updated here; the ellipse effects
            // get their matrix per draw.
            _DefaultRectWVPParam.SetValue(WorldViewProjMatrix);
            _DefaultTextWVPParam.SetValue(WorldViewProjMatrix);
            _ZalvaTroWVPParam.SetValue(WorldViewProjMatrix);
        }

        /// <summary>
        /// Resets the projection matrix to the proper size and aspect ratio based on the original projection.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void SetClientWindowSize(int width, int height)
        {
            //The size the game is defined to be
            if (_LastWindowWidth == 0)
            {
                // With nothing recorded yet, the current window size serves as the previous one.
                _LastWindowWidth = _WindowWidth;
            }

            if (_LastWindowHeight == 0)
            {
                _LastWindowHeight = _WindowHeight;
            }
            //Determine the ratio between these two
            float wratio = (float)_LastWindowWidth / (float)width;
            float hratio = (float)_LastWindowHeight / (float)height;        
            
            //create the new project based on these ratios
            ResetProjectionMatrix(width, height);

            // Records the window size as it is now, which the next call uses as the previous size.
            _LastWindowWidth  = _WindowWidth;
            _LastWindowHeight = _WindowHeight;          
        }

        /// <summary>
        /// Calculates the translation matrix, based on the window width (which can change) and the height (which is ALWAYS constant for
        /// an app). This is used whenever the window client area changes SIZE.
        /// </summary>
        protected void CalculateScreenToLocalMatrix(float scaleWidth, float scaleHeight, out Matrix screenToLocalScaleMatrix, out Matrix screenToLocalTranslationMatrix)
        {
            // Matches the DisplayRotation setter: with constrained proportions both scales take
            // the smaller value and the image is centred.
            if (ConstrainScreenProportions)
            {
                if (scaleHeight < scaleWidth)
                    scaleWidth = scaleHeight;
                else
                    scaleHeight = scaleWidth;

                float translationX;
                float translationY;

                switch (_DisplayRotation)
                {
                    default:
                        // For example, window 1280 by 1024 and native 1920 by 1080 with both
                        // scales 0.6667 give X 0 and Y (1024 minus 720) over 2, which is 152.
                        translationX = ((float)_WindowWidth - (float)NativeGameScreenDimensions.Width * scaleWidth)/2.0F;
                        translationY = ((float)_WindowHeight - (float)NativeGameScreenDimensions.Height * scaleHeight)/2.0F;
                        screenToLocalTranslationMatrix = Matrix.CreateTranslation(translationX, translationY, 0F);
                        break;

                    case DisplayRotationAngles.ROTATE_90:
                        // For 90 degrees the native axes are swapped, and so are the translation
                        // arguments.
                        translationX = ((float)_WindowWidth - (float)NativeGameScreenDimensions.Height * scaleHeight) / 2.0F;
                        translationY = ((float)_WindowHeight - (float)NativeGameScreenDimensions.Width * scaleWidth) / 2.0F;
                        screenToLocalTranslationMatrix = Matrix.CreateTranslation(translationY, translationX, 0F);
                        break;

                    case DisplayRotationAngles.ROTATE_180:
                        // The 180 and 270 cases read the ScaleWidth and ScaleHeight fields instead
                        // of the clamped parameters.
                        translationX = ((float)_WindowWidth - (float)NativeGameScreenDimensions.Width * ScaleWidth) / 2.0F;
                        translationY = ((float)_WindowHeight - (float)NativeGameScreenDimensions.Height * ScaleHeight) / 2.0F;
                        screenToLocalTranslationMatrix = Matrix.CreateTranslation(translationX, translationY, 0F);
                        break;

                    case DisplayRotationAngles.ROTATE_270:
                        translationX = ((float)_WindowWidth - (float)NativeGameScreenDimensions.Height * ScaleHeight) / 2.0F;
                        translationY = ((float)_WindowHeight - (float)NativeGameScreenDimensions.Width * ScaleWidth) / 2.0F;
                        screenToLocalTranslationMatrix = Matrix.CreateTranslation(translationY, translationX, 0F);
                        break;
                }
                // Uniform scale, since both values were equalised above.
                Matrix scale = Matrix.CreateScale(scaleWidth, scaleHeight, 1.0F);
                screenToLocalScaleMatrix = scale;
            }
            else
            {
                // Without constrained proportions there is no centring offset.
                screenToLocalTranslationMatrix = Matrix.CreateTranslation(0F, 0F, 0F);
                switch (_DisplayRotation)
                {
                    default:
                        screenToLocalScaleMatrix = Matrix.CreateScale(scaleWidth, scaleHeight, 1.0F);
                        break;

                    case DisplayRotationAngles.ROTATE_90:
                        // 90 and 270 degrees swap the scales to match the swapped native axes.
                        screenToLocalScaleMatrix = Matrix.CreateScale(scaleHeight, scaleWidth, 1.0F);
                        break;

                    case DisplayRotationAngles.ROTATE_180:
                        screenToLocalScaleMatrix = Matrix.CreateScale(scaleWidth, scaleHeight, 1.0F);
                        break;

                    case DisplayRotationAngles.ROTATE_270:
                        screenToLocalScaleMatrix = Matrix.CreateScale(scaleHeight, scaleWidth, 1.0F);
                        break;
                }
            }
        }

        /// <summary>
        /// Simple getter for ScreenToLocal methods
        /// </summary>
        public Int32 GetDisplayRotation()
        {
            // Numeric value of the current rotation enum.
            return (Int32)_DisplayRotation;
        }

        /// <summary>
        /// Sets the display rotation, which is how the client area is set up and handled.
        /// </summary>
        public DisplayRotationAngles DisplayRotation
        {
            get
            {
                return _DisplayRotation;
            }

            set
            {
                // Does nothing before SetupEngine, and the rotation value is not stored either.
                if (!IsInitialized) return;

                _DisplayRotation = value;

                // Each case sets the rotation, computes scales from window over native size (axes
                // swapped for 90 and 270), replaces a zero scale with 1 and picks a translation
                // that brings the rotated image back into the window.
                switch (_DisplayRotation)
                {
                    default:
                        ScreenRotationMatrix = Matrix.CreateRotationZ(0f);                        
                        // For example, window 1280 by 720 and native 1920 by 1080 give 0.6667 on
                        // both axes.
                        ScaleWidth = (float)_WindowWidth / (float)NativeGameScreenDimensions.Width;
                        ScaleHeight = (float)_WindowHeight / (float)NativeGameScreenDimensions.Height;

                        // A window size of 0 would give a zero scale; 1 is used instead so the
                        // matrices stay invertible.
                        if (ScaleWidth == 0F) ScaleWidth = 1.0F;
                        if (ScaleHeight == 0F) ScaleHeight = 1.0F;

                        if (ConstrainScreenProportions == false)
                        {
                            // Unrotated and unconstrained, the image starts at the window origin.
                            ScreenTranslationMatrix = Matrix.CreateTranslation(0F, 0F, 0F);
                            
                        }
                        else
                        {
                            // Keeps the aspect ratio by using the smaller scale on both axes.
                            if (ScaleHeight < ScaleWidth) ScaleWidth = ScaleHeight;
                            else ScaleHeight = ScaleWidth;

                            // Centres the scaled image; the example window 1280 by 1024 with
                            // native 1920 by 1080 gives X 0 and Y 152.
                            float translationX = ((float)_WindowWidth - (float)NativeGameScreenDimensions.Width * ScaleWidth) /2.0F;
                            float translationY = ((float)_WindowHeight - (float)NativeGameScreenDimensions.Height * ScaleHeight) /2.0F;
                            ScreenTranslationMatrix = Matrix.CreateTranslation(translationX, translationY, 0F);
                        }
                        break;

                    case DisplayRotationAngles.ROTATE_90:
                        // A quarter turn maps a native point (x, y) to (-y, x), so the image lies
                        // left of the Y axis until translated.
                        ScreenRotationMatrix = Matrix.CreateRotationZ(MathHelper.PiOver2); 
                        // Native height spans the window width and native width spans the window
                        // height.
                        ScaleWidth = (float)_WindowWidth / (float)NativeGameScreenDimensions.Height;
                        ScaleHeight = (float)_WindowHeight / (float)NativeGameScreenDimensions.Width;

                        if (ScaleWidth == 0F) ScaleWidth = 1.0F;
                        if (ScaleHeight == 0F) ScaleHeight = 1.0F;

                        //Rotate 90 degrees, and translate to bounds
                        if (ConstrainScreenProportions == false)
                        {
                            // Shifting by the window width moves the rotated image from negative X
                            // back into the window.
                            ScreenTranslationMatrix = Matrix.CreateTranslation((float)_WindowWidth, 0F, 0F);
                        }
                        else
                        {
                            if (ScaleHeight < ScaleWidth) ScaleWidth = ScaleHeight;
                            else ScaleHeight = ScaleWidth;

                            float translationX = ((float)_WindowWidth - (float)NativeGameScreenDimensions.Height * ScaleHeight) /2.0F;
                            float translationY = ((float)_WindowHeight - (float)NativeGameScreenDimensions.Width * ScaleWidth) /2.0F;
              
                            // For example, window 1080 by 2400 and native 1920 by 1080 give both
                            // scales 1 and translation (1080, 240), so the image covers X 0 to
                            // 1080 and Y 240 to 2160.
                            ScreenTranslationMatrix = Matrix.CreateTranslation((float)_WindowWidth - translationX, translationY, 0F);
                        }
                        break;

                    case DisplayRotationAngles.ROTATE_180:
                        // A half turn maps (x, y) to (-x, -y), so both axes need shifting.
                        ScreenRotationMatrix = Matrix.CreateRotationZ(MathHelper.Pi);
                        ScaleWidth = (float)_WindowWidth / (float)NativeGameScreenDimensions.Width;
                        ScaleHeight = (float)_WindowHeight / (float)NativeGameScreenDimensions.Height;

                        if (ScaleWidth == 0F) ScaleWidth = 1.0F;
                        if (ScaleHeight == 0F) ScaleHeight = 1.0F;

                        //Rotate 180 degrees, and translate to bounds.
                        if (ConstrainScreenProportions == false)
                        {
                            // Shifting by the full window size brings both negated axes back into
                            // view.
                            ScreenTranslationMatrix = Matrix.CreateTranslation((float)_WindowWidth, (float)_WindowHeight, 0F);
                        }
                        else
                        {
                            if (ScaleHeight < ScaleWidth) ScaleWidth = ScaleHeight;
                            else ScaleHeight = ScaleWidth;

                            float translationX = ((float)_WindowWidth - (float)NativeGameScreenDimensions.Width * ScaleWidth) / 2.0F;
                            float translationY = ((float)_WindowHeight - (float)NativeGameScreenDimensions.Height * ScaleHeight) / 2.0F;

                            // The centring offsets are taken from the far edges because the half
                            // turn reverses both axes.
                            ScreenTranslationMatrix = Matrix.CreateTranslation((float)_WindowWidth - translationX, (float)_WindowHeight - translationY, 0F);
                        }                       
                        break;

                    case DisplayRotationAngles.ROTATE_270:
                        // Three quarters of a full turn maps (x, y) to (y, -x).
                        ScreenRotationMatrix = Matrix.CreateRotationZ(0.75F * MathHelper.TwoPi);
                        ScaleWidth = (float)_WindowWidth / (float) NativeGameScreenDimensions.Height;
                        ScaleHeight = (float)_WindowHeight / (float)NativeGameScreenDimensions.Width;

                        if (ScaleWidth == 0F) ScaleWidth = 1.0F;
                        if (ScaleHeight == 0F) ScaleHeight = 1.0F;

                        //Rotate 270 degrees, and translate to bounds
                        if (ConstrainScreenProportions == false)
                        {
                            // Only Y was negated, so only the window height is added.
                            ScreenTranslationMatrix = Matrix.CreateTranslation(0F, (float)_WindowHeight, 0F);
                        }
                        else
                        {
                            if (ScaleHeight < ScaleWidth) ScaleWidth = ScaleHeight;
                            else ScaleHeight = ScaleWidth;

                            float translationX = ((float)_WindowWidth - (float)NativeGameScreenDimensions.Height * ScaleHeight) / 2.0F;
                            float translationY = ((float)_WindowHeight - (float)NativeGameScreenDimensions.Width * ScaleWidth) / 2.0F;
              
                            // X stays at the centring offset and Y is measured from the bottom
                            // edge.
                            ScreenTranslationMatrix = Matrix.CreateTranslation(translationX, (float)_WindowHeight - translationY, 0F);
                        }
                        break;
                }

                ScreenScaleMatrix = Matrix.CreateScale(ScaleWidth, ScaleHeight, 1.0F);
                Matrix invertedScaleMatrix = ScreenScaleMatrix;
                // A diagonal scale is inverted by taking reciprocals of its diagonal entries.
                invertedScaleMatrix.M11 = 1.0F/ScreenScaleMatrix.M11;
                invertedScaleMatrix.M22 = 1.0F/ScreenScaleMatrix.M22;
                invertedScaleMatrix.M33 = 1.0F/ScreenScaleMatrix.M33;
                if (InputMgr != null)
                {
                    // Inverse translation, inverse scale and inverse rotation in that order undo
                    // ScreenMatrix, so window pointer positions map back to native game
                    // coordinates.
                    InputMgr.MouseInputTranslationMatrix = (Matrix.Invert(ScreenTranslationMatrix) * invertedScaleMatrix * Matrix.Invert(ScreenRotationMatrix));
                }

                // With row vectors the point is rotated first, then scaled, then moved.
                ScreenMatrix = ScreenRotationMatrix * ScreenScaleMatrix * ScreenTranslationMatrix;

                Matrix screenToLocalMatrix, localToScreenMatrix;
                // The first output holds the scale and the second the translation, despite the
                // names they are given here.
                CalculateScreenToLocalMatrix(ScaleWidth, ScaleHeight, out screenToLocalMatrix, out localToScreenMatrix);
                // Scale followed by translation.
                Matrix localToScreenTranslationMatrix = screenToLocalMatrix * localToScreenMatrix;

                //This takes Panel Positions into consideration
                Matrix concatenatedPanelMatrix = Matrix.Identity;
                if (UserInterfaceScreen != null)
                {
                    // Walks from the UI screen's panel up through each parent, multiplying their
                    // matrices.
                    for (PanelScaler p = UserInterfaceScreen.Panel; p != null; p = p.ParentScaler)                 
                    {
                        concatenatedPanelMatrix *= p.PanelMatrix;                       
                    }
                }


                concatenatedPanelMatrix *= localToScreenTranslationMatrix;
                // Inverting the chain gives the mapping ScreenToLocalCoord uses for components
                // that have no panel.
                _ScreenToLocalMatrix = Matrix.Invert(concatenatedPanelMatrix);

                // Handlers receive window width, height and the rotation as unsigned numbers.
                if (_DisplaySizeChanged != null)
                    _DisplaySizeChanged((uint)_WindowWidth, (uint)_WindowHeight, (uint)_DisplayRotation);
            }
        }

        /// <summary> 
        /// This method allows the gameengine to get the scale and translation of the screen/window from the game, before
        /// any sort of rendering or input is handled.
        /// </summary>
        public void GetGameScreenInfo(IMCPGameInterface     game)
        {
            // The game reports its screen width and height, window width and height, and whether
            // proportions are constrained.
            game.GetScreenConfig(out Int32 sw, out Int32 sh, out Int32 ww, out Int32 wh, out bool constrain);

            if (sh == 0)
            {
                // A zero size from the game falls back to the window's client size.
                sh = _WindowHeight;
            }
   
            if (sw == 0)
            {
                sw = _WindowWidth;
            }

            // The setter reruns DisplayRotation, so the matrices reflect the constrain flag at
            // once.
            ConstrainScreenProportions = constrain; 
            
            // Listeners are told the current native size, which this method does not change.
            ScreenDimensionsChanged?.Invoke((uint)NativeGameScreenDimensions.Width, (uint)NativeGameScreenDimensions.Height);

            DisplayRotation = _DisplayRotation;
        }

        public void LoadContent()
        {
        }

        public bool CanDeviceRotate
        {
            get
            {
                // True until Update gives up waiting for a requested rotation.
                return !_DeviceCannotRotate;
            }
        }

        public void ApplyScreenRotation(DisplayRotationAngles rotation, Boolean lockRotation)
        {
            // Default is kept when there is no Display.
            DisplayOrientation orientation = DisplayOrientation.Default;
            if (Display != null)
            {
                // The enum is stored as a ushort on the Display, so values 0 to 3 map to the
                // orientation names below and any other value maps to Default.
                Display.Rotation = (ushort)rotation;
                Display.LockRotation = lockRotation;

                switch (Display.Rotation)
                {
                    default:
                        orientation = DisplayOrientation.Default;
                        break;

                    case 0:
                        orientation = DisplayOrientation.LandscapeLeft;
                        break;

                    case 1:
                        orientation = DisplayOrientation.PortraitDown;
                        break;

                    case 2:
                        orientation = DisplayOrientation.LandscapeRight;
                        break;

                    case 3:
                        orientation = DisplayOrientation.Portrait;
                        break;
                }
            }

            Int32 rotType = (Int32)rotation;
            // Without a registered GraphicsDeviceManager, only the Display and the orientation
            // variable are updated.
            GraphicsDeviceManager manager = (GraphicsDeviceManager)this.GameServices.GetService(typeof(GraphicsDeviceManager));
            if (manager != null)
            {
                DisplayOrientation og;
                Android.Content.PM.ScreenOrientation oe;
                // A locked rotation pins one orientation; values outside 0 to 3 fall back to
                // landscape.
                if (lockRotation)
                {
                    switch (rotType)
                    {
                        default:
                            og = DisplayOrientation.LandscapeLeft;
                            oe = Android.Content.PM.ScreenOrientation.Landscape;
                            break;

                        case 0:
                            og = DisplayOrientation.LandscapeLeft;
                            oe = Android.Content.PM.ScreenOrientation.Landscape;
                            break;

                        case 1:
                            og = DisplayOrientation.Portrait | DisplayOrientation.PortraitDown;
                            oe = Android.Content.PM.ScreenOrientation.ReversePortrait;
                            break;

                        case 2:
                            og = DisplayOrientation.LandscapeRight;
                            oe = Android.Content.PM.ScreenOrientation.ReverseLandscape;
                            break;

                        case 3:
                            og = DisplayOrientation.Portrait;
                            oe = Android.Content.PM.ScreenOrientation.Portrait;
                            break;
                    }
                }
                else
                {
                    // An unlocked rotation allows all four orientations and hands control to the
                    // sensor.
                    og = DisplayOrientation.Portrait | DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight | DisplayOrientation.PortraitDown;
                    oe = Android.Content.PM.ScreenOrientation.Sensor;
                }

                // Only a real change is written and marked pending, so repeating the same request
                // does not restart the wait in Update.
                if ((manager.SupportedOrientations != og) || (Game.Activity.RequestedOrientation != oe))
                {
                    manager.SupportedOrientations = og;
                    Game.Activity.RequestedOrientation = oe;
                    _PendingRotationChange = true;
                }
            }

            // The variable container may be missing when this runs before SetupEngine, hence the
            // null-conditional call.
            _VariableContainer?.AddorUpdateVariable("_orientation", orientation.ToString());
        }

        public void UnloadContent()
        {
        }
 
		//Send input into the game
        /// <summary>
        /// This handles all user input.
        /// </summary>
        public void Input(GameTime gameTime)
        {
            // Touch triggers from the last frame are cleared before new input is read.
            ScreenComponent.ClearTouchTriggers();
            // Input is read every frame, but the manager is told to disable it while input is off
            // or the game has lost focus.
            InputMgr.Update(gameTime, (InputDisabled || LostFocus));
            
            // Adding, removing and checking screens take the same lock, so the collection does not
            // change during this pass.
            lock (GameScreens)
            {
                // Index 0 is treated as the front; a blocking screen silences the screens after it
                // in the array.
                GameScreen[] sortedScreens = GameScreens.GetFrontToBackDepthSortedGameScreens();
                if (sortedScreens != null && sortedScreens.Any())
                {
                    //we need to find the screen that is blocking input (if there is one).
                    for (int counter = 0; counter < sortedScreens.Length; counter++)
                    {
                        //Should not happen, but just in case.
                        if (sortedScreens[counter] == null)
                            continue;
                       
                        //Don't consider screens that aren't visible
                        if (!sortedScreens[counter].Visible)
                        {
                            // Hidden screens are removed but do not block the screens after them.
                            sortedScreens[counter] = null;
                            continue;
                        }

                        // For example, A (blocks input), B, C (overrides the block) in that order:
                        // B is removed and A and C receive input.
                        if (sortedScreens[counter].BlocksInput)
                        {
                            //screen counter blocks everything from here on down.  Remove screens from the list that should
                            //not handle input any further.
                            for (int counter2 = sortedScreens.Length - 1; counter2 > counter; counter2--)
                            {
                                //This screen overrides the block, so deliberately leave it in the list.
                                if (sortedScreens[counter2].OverrideInputBlocked)
                                    continue;

                                //This screen doesn't want its input processing.  Remove it from the collection
                                sortedScreens[counter2] = null;
                            }

                            // Only the first blocking screen matters; later ones are already
                            // removed or override the block.
                            break;
                        }
                    }
                    
                    try
                    {
                        foreach (GameScreen sortedScreen in sortedScreens)
                        {                                                                      
                            if (sortedScreen != null)
                            {
                                // Each screen has its own try, so one failing screen does not stop
                                // input for the others.
                                try
                                {
                                    // Screens that are not yet initialized are skipped.
                                    if (sortedScreen.Initialized)
                                    {
                                        sortedScreen.Input();
                                    }
                                }
                                catch (Exception e)
                                {

                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {

                    }    
                } 
            }
        }

        private void ApplySizeChanges()
        {
            ScreenDimensionsChanged?.Invoke((uint)NativeGameScreenDimensions.Width, (uint)NativeGameScreenDimensions.Height);
            DisplayRotation = _DisplayRotation;
        }

        public void Update(GameTime gameTime)
        {
            // Remembered for CurrentGameTime.
            _GameTime = gameTime;

            // While a rotation request is pending, each frame either counts down or checks whether
            // the device now matches the request.
            if (!_DeviceCannotRotate && _PendingRotationChange)
            {
                --_RotationTimeOut;
                // With the reset value 30, the device is marked unable to rotate on the 31st frame
                // without a match.
                if (_RotationTimeOut < 0)
                {
                    _DeviceCannotRotate = true;
                }
                else if (((Game.Activity.Resources.Configuration.Orientation == Android.Content.Res.Orientation.Portrait) && ((Game.Activity.RequestedOrientation == Android.Content.PM.ScreenOrientation.Portrait) || (Game.Activity.RequestedOrientation == Android.Content.PM.ScreenOrientation.ReversePortrait))) ||
                         ((Game.Activity.Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape) && ((Game.Activity.RequestedOrientation == Android.Content.PM.ScreenOrientation.Landscape) || (Game.Activity.RequestedOrientation == Android.Content.PM.ScreenOrientation.ReverseLandscape))) ||
                         (Game.Activity.RequestedOrientation == Android.Content.PM.ScreenOrientation.Sensor))
                {
                    // The change applies when the configuration is portrait and a portrait
                    // orientation was requested, or landscape with a landscape request, or
                    // whenever the sensor controls orientation.
                    ApplySizeChanges();
                    _PendingRotationChange = false;
                    // The countdown restarts for the next request.
                    _RotationTimeOut = _RotationTimeOutReset;
                }
            }

            lock (GameScreens)
            {
                // Same ordering and blocking rules as Input, but for updates.
                GameScreen[] sortedScreens = GameScreens.GetFrontToBackDepthSortedGameScreens();
                if (sortedScreens != null && sortedScreens.Any())
                {
                    //we need to find the screen that is blocking updates (if there is one).
                    for (int counter = 0; counter < sortedScreens.Length; counter++)
                    {
                        //Should not happen, but just in case.
                        if (sortedScreens[counter] == null)
                            continue;

                        //Remove screens from being updated that aren't intialized or have been disposed
                        if (!sortedScreens[counter].Initialized || sortedScreens[counter].IsDisposed)
                        {
                            // Uninitialized or disposed screens are dropped and do not block the
                            // screens after them.
                            sortedScreens[counter] = null;
                            continue;
                        }

                        // The first screen that blocks updates removes the screens after it,
                        // except those overriding the block.
                        if (sortedScreens[counter].BlocksUpdate)
                        {
                            //screen counter blocks everything from here on down.  Remove screens from the list that should
                            //not update any further.
                            for (int counter2 = sortedScreens.Length - 1; counter2 > counter; counter2--)
                            {
                                //This screen overrides the block, so deliberately leave it in the list.
                                if (sortedScreens[counter2].OverrideUpdateBlocked)
                                    continue;

                                //This screen doesn't want its update processing.  Remove it from the collection
                                sortedScreens[counter2] = null;
                            }

                            break;
                        }
                    }

                    try
                    {
                        foreach (GameScreen sortedScreen in sortedScreens)
                        {                         
                            if (sortedScreen != null)
                            {
                                // Each screen has its own try, so one failing update does not stop
                                // the rest.
                                try
                                {
                                    if (sortedScreen.Initialized && !sortedScreen.IsDisposed)
                                    {
                                        sortedScreen.Update(gameTime);
                                    }
                                }
                                catch (Exception e)
                                {
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                    }

                    // Starts as every screen; screens behind an input-blocking screen are removed
                    // below.
                    List<GameScreen> inputScreens = new List<GameScreen>();

                    foreach (GameScreen activeScreen in GameScreens)
                    {
                        inputScreens.Add(activeScreen);
                    }

                    //Need to go from front to back and "knock out" any input blocked screens
                    for (int counter = GameScreens.Count() - 1; counter >= 0; counter--)
                    {
                        if (GameScreens[counter].BlocksInput)
                        {
                            //No need to process further
                            if (counter <= 0)
                            {
                                // A blocking screen at index 0 has nothing behind it to remove.
                                break;
                            }

                            //From here on down, we have to only allow input to go to the screens that don't mind being blocked.
                            for (int counter2 = counter - 1; counter2 >= 0; counter2--)
                            {
                                // For example, with three screens and index 2 blocking input,
                                // indexes 1 and 0 lose input unless they override the block.
                                if (!GameScreens[counter2].OverrideInputBlocked)
                                {
                                    inputScreens.Remove(GameScreens[counter2]);
                                }
                            }

                            break;
                        }
                    }

                    foreach (GameScreen activeScreen in GameScreens)
                    {
                        // Screens with input disabled or already disposed never get input,
                        // whatever the blocking gives.
                        if (!activeScreen.InputDisabled && !activeScreen.IsDisposed)
                        {
                            // The resulting flag is stored on each screen for its own input
                            // handling.
                            activeScreen.IsInputAllowed = inputScreens.Contains(activeScreen);
                        }
                        else
                        {
                            activeScreen.IsInputAllowed = false;
                        }
                    }
 
                }
            }
        }

		//This contains all the information to put an image on the screen

		
		public void DrawStringObject(PanelScaler panel, SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effect, float layerDepth, Effect shadereffect = null, bool doNotBlend = false, bool ignoreWorldViewProj = true, DepthStencilState stencilState = null)
        {
            // Fully transparent text is never queued, with no exception for DoNotBlend or a
            // stencil state.
            if (color.A == 0) return;

            // Only collects the parameters; nothing is drawn until DrawRenderList processes the
            // current level.
            TextObject textcontainer = new TextObject();

            textcontainer.spriteFont = spriteFont;
            textcontainer.text = text;
            textcontainer.position = position;
            textcontainer.color = color;
            textcontainer.rotation = rotation;
            textcontainer.origin = origin;
            textcontainer.scale = scale;
            textcontainer.effects = effect;
            textcontainer.layerDepth = layerDepth;
            textcontainer.shaderEffects = shadereffect;
            textcontainer.Panel = panel;
            textcontainer.DoNotBlend = doNotBlend;
            textcontainer.IgnoreWorldViewProj = ignoreWorldViewProj;
            textcontainer.StencilState = stencilState;

            // Keyed by layerDepth in a SortedList, which throws ArgumentException for a key its
            // comparer treats as equal to one already present, so the comparer decides whether
            // equal depths may coexist.
            _CurrentRenderStackObject.RenderList.Add(layerDepth, textcontainer);
        }

		public void DrawRectObject(PanelScaler panel, Vector2 position, int width, int height, Color color, float rotation, Vector2 origin, Vector2 scale, float layerDepth, Effect shadereffect = null, bool doNotBlend = false, bool ignoreWorldViewProj = true, DepthStencilState stencilState = null)
		{
			// Transparent rectangles are still queued when they use DoNotBlend or a stencil state,
			// because they can still write to the target or the stencil buffer.
			if(color.A == 0 && !doNotBlend && stencilState == null) return;
			
			RectObject rectcontainer = new RectObject();
			
			rectcontainer.position = position;
			rectcontainer.Width = width;
			rectcontainer.Height = height;
			rectcontainer.color = color;
			rectcontainer.rotation = rotation;
			rectcontainer.origin = origin;
			rectcontainer.scale = scale;
			rectcontainer.layerDepth = layerDepth;
			rectcontainer.shaderEffects = shadereffect;
            rectcontainer.Panel = panel;
			rectcontainer.DoNotBlend = doNotBlend;
            rectcontainer.IgnoreWorldViewProj = ignoreWorldViewProj;
            rectcontainer.StencilState = stencilState;

            // Same depth-keyed queue as the other Draw*Object methods.
            _CurrentRenderStackObject.RenderList.Add(layerDepth, rectcontainer);
		}

        public void DrawEllipseObject(IMCPRenderItem panel, Vector2 position, int width, int height, Color color, float rotation, float lineThickness, Vector2 origin, Vector2 scale, float layerDepth, Effect shadereffect, bool filled = false, bool doNotBlend = false, bool ignoreWorldViewProj = true, DepthStencilState stencilState = null, uint partialEllipse = 0)
        {
            // Same transparency rule as for rectangles.
            if (color.A == 0 && !doNotBlend && stencilState == null) return;

            EllipseObject rectcontainer = new EllipseObject();

            rectcontainer.position = position;
            rectcontainer.Width = width;
            rectcontainer.Height = height;
            rectcontainer.color = color;
            rectcontainer.rotation = rotation;
            rectcontainer.lineThickness = lineThickness;
            rectcontainer.filled = filled;
            rectcontainer.origin = origin;
            rectcontainer.scale = scale;
            rectcontainer.layerDepth = layerDepth;
            rectcontainer.shaderEffects = shadereffect;
            // The panel argument must actually be a PanelScaler, or the cast throws
            // InvalidCastException.
            rectcontainer.Panel = (PanelScaler)panel;
            rectcontainer.DoNotBlend = doNotBlend;
            rectcontainer.IgnoreWorldViewProj = ignoreWorldViewProj;
            rectcontainer.StencilState = stencilState;
            // A value above 0 selects the partial ellipse effect when drawn; 0 draws a whole
            // ellipse.
            rectcontainer.PartialEllipse = partialEllipse;

            _CurrentRenderStackObject.RenderList.Add(layerDepth, rectcontainer);
        }

		#region DrawSpriteObjects

		public void DrawSpriteObject(PanelScaler panel, Texture2D texture, Vector2 position, RectangleF? sourceRectangle, Color color, float rotation, Vector2 origin, float width, float height, SpriteEffects effect, float layerDepth, Effect shadereffect = null, bool UsePremultipliedAlpha = false, bool doNotBlend = false, bool ignoreWorldViewProj = true, DepthStencilState stencilState = null)
		{
			// A null texture is logged with the current stack trace and nothing is queued.
			if(texture == null)
			{
                _DebugLogger.Debug(string.Format("Attempt to add a SpriteObject to the renderlist with a null texture. StackTrace: {0} ", Environment.StackTrace.ToString()));
				return;
			}
			if(color.A == 0 && !doNotBlend && stencilState == null) return;
			
			// The Sprite2 type carries an explicit width and height instead of a scale, so the
			// quad size does not depend on the source rectangle.
			SpriteObject2 spritecontainer = new SpriteObject2();
			
			spritecontainer.texture = texture;
			spritecontainer.position = position;
			spritecontainer.sourceRectangle = sourceRectangle;
			spritecontainer.Width = width;
			spritecontainer.Height = height;
			spritecontainer.color = color;
			spritecontainer.rotation = rotation;
			spritecontainer.origin = origin;
			spritecontainer.effects = effect;
			spritecontainer.layerDepth = layerDepth;
			spritecontainer.shaderEffects = shadereffect;
            spritecontainer.Panel = panel;
			spritecontainer.DoNotBlend = doNotBlend;
			spritecontainer.PremultipliedAlpha = UsePremultipliedAlpha;
            spritecontainer.IgnoreWorldViewProj = ignoreWorldViewProj;
            spritecontainer.StencilState = stencilState;

            _CurrentRenderStackObject.RenderList.Add(layerDepth, spritecontainer);
		}

		public void DrawSpriteObject(PanelScaler panel, Texture2D texture, Vector2 position, RectangleF? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effect, float layerDepth, Effect shadereffect = null, bool UsePremultipliedAlpha = false, bool doNotBlend = false, bool ignoreWorldViewProj = true, DepthStencilState stencilState = null)
		{
			// A null texture is logged with the current stack trace and nothing is queued.
			if(texture == null)
			{
                _DebugLogger.Debug(string.Format("Attempt to add a SpriteObject to the renderlist with a null texture. StackTrace: {0} ", Environment.StackTrace.ToString()));
				return;
			}
			if(color.A == 0 && !doNotBlend && stencilState == null) return;
			
			// Here the quad takes the source rectangle's size and the scale is applied by the
			// object's matrix.
			SpriteObject spritecontainer = new SpriteObject();
			
			spritecontainer.texture = texture;
			spritecontainer.position = position;
			spritecontainer.sourceRectangle = sourceRectangle;
			spritecontainer.color = color;
			spritecontainer.rotation = rotation;
			spritecontainer.origin = origin;
			spritecontainer.scale = scale;
			spritecontainer.effects = effect;
			spritecontainer.layerDepth = layerDepth;
			spritecontainer.shaderEffects = shadereffect;
            spritecontainer.Panel = panel;
			spritecontainer.DoNotBlend = doNotBlend;
			spritecontainer.PremultipliedAlpha = UsePremultipliedAlpha;
            spritecontainer.IgnoreWorldViewProj = ignoreWorldViewProj;
            spritecontainer.StencilState = stencilState;

            _CurrentRenderStackObject.RenderList.Add(layerDepth, spritecontainer);
		}

        /// <summary>
        /// clip false draws the sprite past the current scissor rectangle. saveGraphicsState puts
        /// the device's blend, depth-stencil, rasterizer and sampler states back once the sprite is
        /// drawn. featherScreenEdge samples the texture linearly and clamped, so an edge that is cut
        /// or scaled fades smoothly. endDrawHere draws the level's list at once, this sprite with
        /// it, and empties it.
        /// </summary>
        public void DrawSpriteObject(PanelScaler panel, Texture2D texture, Vector2 position, Rectangle sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effect, float layerDepth, Effect shadereffect = null, bool UsePremultipliedAlpha = false, bool doNotBlend = false, bool ignoreWorldViewProj = true, DepthStencilState stencilState = null, bool clip = true, bool saveGraphicsState = false, bool featherScreenEdge = false, bool endDrawHere = false)
        {
            // A null texture is logged with the current stack trace and nothing is queued.
            if (texture == null)
            {
                _DebugLogger.Debug(string.Format("Attempt to add a SpriteObject to the renderlist with a null texture. StackTrace: {0} ", Environment.StackTrace.ToString()));
                return;
            }
            if (color.A == 0 && !doNotBlend && stencilState == null) return;

            SpriteObject spritecontainer = new SpriteObject();

            spritecontainer.texture = texture;
            spritecontainer.position = position;
            // The integer source rectangle is copied into a float rectangle so it shares the
            // drawing path of the other sprite overload.
            spritecontainer.sourceRectangle = new RectangleF((float)sourceRectangle.X, (float)sourceRectangle.Y, (float)sourceRectangle.Width, (float)sourceRectangle.Height);
            spritecontainer.color = color;
            spritecontainer.rotation = rotation;
            spritecontainer.origin = origin;
            spritecontainer.scale = scale;
            spritecontainer.effects = effect;
            spritecontainer.layerDepth = layerDepth;
            spritecontainer.shaderEffects = shadereffect;
            spritecontainer.Panel = panel;
            spritecontainer.DoNotBlend = doNotBlend;
            spritecontainer.PremultipliedAlpha = UsePremultipliedAlpha;
            spritecontainer.IgnoreWorldViewProj = ignoreWorldViewProj;
            spritecontainer.StencilState = stencilState;
            // These three flags are honoured only by the Sprite branch of DrawRenderList.
            spritecontainer.Clip = clip;
            spritecontainer.SaveGraphicsState = saveGraphicsState;
            spritecontainer.FeatherScreenEdge = featherScreenEdge;

            _CurrentRenderStackObject.RenderList.Add(layerDepth, spritecontainer);

            // Draws everything queued at this level so far, this sprite included, then empties the
            // list so nothing is drawn twice.
            if (endDrawHere)
            {
                DrawRenderList(out bool doNotBlendEnabled, out SortedList<float, IDrawingObject> doNotBlendList);
                _CurrentRenderStackObject.RenderList.Clear();
            }
        }
		#endregion
		
		//This contains all the information to put an image on the screen
		public void Draw3DObject(PanelScaler panel, Model3DComponent component, Vector2 position, int width, int height, Color color, float rotation, Vector2 origin, Vector2 scale, float layerDepth, Effect lightingeffect, bool clearZBuffer = false, bool doNotBlend = false, bool ignoreWorldViewProj = true, DepthStencilState stencilState = null)
		{
			// A null component is logged with the current stack trace and nothing is queued.
			if(component == null)
			{
                _DebugLogger.Debug(string.Format("Attempt to add a Draw3DObject to the renderlist with a null Model3DObject. StackTrace: {0} ", Environment.StackTrace.ToString()));		
				return;
			}
			if(color.A == 0 && !doNotBlend && stencilState == null) return;
			
			Model3DObject model3dcontainer = new Model3DObject();
			model3dcontainer.Panel = panel;
			model3dcontainer.component = component;
			model3dcontainer.position = position;
			model3dcontainer.width = width;
			model3dcontainer.height = height;
			model3dcontainer.color = color;
			model3dcontainer.rotation = rotation;
			model3dcontainer.origin = origin;
			model3dcontainer.scale = scale;
			model3dcontainer.layerDepth = layerDepth;
			model3dcontainer.lightingEffects = lightingeffect;
            model3dcontainer.clearZBuffer = clearZBuffer;
            model3dcontainer.DoNotBlend = doNotBlend;
            model3dcontainer.IgnoreWorldViewProj = ignoreWorldViewProj;
            model3dcontainer.StencilState = stencilState;

            _CurrentRenderStackObject.RenderList.Add(layerDepth, model3dcontainer);
		}

        public void DrawVideoObject(PanelScaler panel, IVideoTextureRetriever retriever, Vector2 position, RectangleF? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effect, float layerDepth, Effect shadereffect = null, bool UsePremultipliedAlpha = false, bool doNotBlend = false, bool ignoreWorldViewProj = true, DepthStencilState stencilState = null)
        {
            // A null retriever is logged with the current stack trace and nothing is queued.
            if (retriever == null)
            {
                _DebugLogger.Debug(string.Format("Attempt to add a VideoObject to the renderlist with a null video texture retriever. StackTrace: {0} ", Environment.StackTrace.ToString()));
                return;
            }
            if (color.A == 0 && !doNotBlend && stencilState == null) return;

            // The video texture is fetched from the retriever when drawn, not when queued, so each
            // frame shows the latest frame.
            VideoObject videocontainer = new VideoObject();
            videocontainer.retriever = retriever;
            videocontainer.position = position;
            videocontainer.sourceRectangle = sourceRectangle;
            videocontainer.color = color;
            videocontainer.rotation = rotation;
            videocontainer.origin = origin;
            videocontainer.scale = scale;
            videocontainer.effects = effect;
            videocontainer.layerDepth = layerDepth;
            videocontainer.shaderEffects = shadereffect;
            videocontainer.Panel = panel;
            videocontainer.DoNotBlend = doNotBlend;
            videocontainer.PremultipliedAlpha = UsePremultipliedAlpha;
            videocontainer.IgnoreWorldViewProj = ignoreWorldViewProj;
            videocontainer.StencilState = stencilState;

            _CurrentRenderStackObject.RenderList.Add(layerDepth, videocontainer);
        }
        #region 2 other methods
        /// <summary>
        /// Update the Stencil buffer with current game screen location and size.
        /// </summary>
        /// <param name="screen"></param>
        protected void DrawStencilCutout(GameScreen screen)
        {
            // The screen's quad goes through its panel chain and then ScreenMatrix; a screen
            // without a panel uses ScreenMatrix alone.
            Matrix concatenatedPanelMatrix = Matrix.Identity;

            if (screen.Panel != null)
            {
                Matrix concatenatedMatrix = screen.Panel.PanelMatrix;
                for (PanelScaler parentPanel = screen.Panel.ParentScaler; parentPanel != null; parentPanel = parentPanel.ParentScaler)
                {
                    concatenatedMatrix *= parentPanel.PanelMatrix;
                }

                //The localtoscreenmatrix is left out because we're in screen coordinates at this point.
                concatenatedPanelMatrix = concatenatedMatrix * ScreenMatrix;
            }
            else
            {
                concatenatedPanelMatrix = ScreenMatrix;
            }

            // Pivot transform: move by minus position and origin, scale, rotate, move back by
            // position; with no scale or rotation the net effect is a shift by minus origin, so
            // origin (10, 0) moves a corner at (100, 50) to (90, 50).
            Matrix translationMatrix    = Matrix.CreateTranslation(-(screen.Position.X + screen.Origin.X), -(screen.Position.Y + screen.Origin.Y), 0);
            Matrix rotationMatrix       = Matrix.CreateRotationZ(screen.Rotation);
            Matrix scaleMatrix          = Matrix.CreateScale(screen.Scale.X, screen.Scale.Y, 1.0f);
            Matrix translationMatrix2   = Matrix.CreateTranslation(screen.Position.X, screen.Position.Y, 0);
            Matrix completeMatrix       = translationMatrix * scaleMatrix * rotationMatrix * translationMatrix2 * concatenatedPanelMatrix;
           
            //position is top left of the screen
            Vector3 transformedPosition = new Vector3(screen.Position.X, screen.Position.Y + screen.Height, 0);
            transformedPosition = Vector3.Transform(transformedPosition, completeMatrix);
            // Corner order bottom-left, top-left, bottom-right, top-right forms two triangles as a
            // strip.
            _StencilVertices[0] = new VertexPositionColor(transformedPosition, Color.White);
            transformedPosition = new Vector3(screen.Position.X, screen.Position.Y, 0);
            transformedPosition = Vector3.Transform(transformedPosition, completeMatrix);
            _StencilVertices[1] = new VertexPositionColor(transformedPosition, Color.White);
            transformedPosition = new Vector3(screen.Position.X + screen.Width, screen.Position.Y + screen.Height, 0);
            transformedPosition = Vector3.Transform(transformedPosition, completeMatrix);
            _StencilVertices[2] = new VertexPositionColor(transformedPosition, Color.White);
            transformedPosition = new Vector3(screen.Position.X + screen.Width, screen.Position.Y, 0);
            transformedPosition = Vector3.Transform(transformedPosition, completeMatrix);
            _StencilVertices[3] = new VertexPositionColor(transformedPosition, Color.White);

            foreach (EffectPass pass in _DefaultRectEffects.CurrentTechnique.Passes)
            {
                // Draws with the rectangle effect using whatever stencil state is on the device.
                pass.Apply();
                GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.TriangleStrip, _StencilVertices, 0, 2);
            }
        }

		public void Draw(GameTime gameTime, ComponentType RenderType, bool isRenderTarget = false)
        {
            // Remembered for CurrentGameTime.
            _GameTime = gameTime;

            // Sorted so that higher indexes are drawn later and therefore end up on top.
            GameScreen[] depthSortedScreens = GameScreens.GetBackToFrontDepthSortedGameScreens();
            if (depthSortedScreens != null && depthSortedScreens.Any())
            {
                // Set by the capture paths so a capture redraw can draw screens that already drew
                // this frame.
                if (_ResetAlreadyDrawnFlags)
                {
                    foreach (GameScreen screen in depthSortedScreens)
                    {
                        screen.ResetAlreadyFlags();
                    }
                }

                bool foundOpaque = false;
                // Walks from the last index down; the first screen that blocks drawing stays, and
                // screens before it are dropped unless they override. The loop stops before index
                // 0, so the first screen in the array is never dropped here.
                for (int i = (depthSortedScreens.Length - 1); i > 0; --i)
                {
                    if (depthSortedScreens[i] != null && (depthSortedScreens[i].BlocksDraw || foundOpaque))
                    {
                        //This is the first blocking screen
                        if (!foundOpaque)
                        {
                            foundOpaque = true;
                        }
                        else if (!depthSortedScreens[i].OverrideDrawBlocked)
                        {
                            depthSortedScreens[i] = null;
                        }
                    }
                }

                // After a lost device, output returns to the back buffer and an empty sprite batch
                // is flushed before drawing resumes.
                if (DeviceLostFlag)
                {
                    GraphicsDevice.SetRenderTarget(null);
                    DeviceLostFlag = false;
                    _SpriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null);
                    _SpriteBatch.End();
                }

                //Clear the backbuffer with nothing
                try
                {
                    // Both branches clear color to transparent, depth to 1 and stencil to 1,
                    // matching the default stencil reference.
                    if (isRenderTarget)
                    {
                        GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.Stencil | ClearOptions.DepthBuffer, Microsoft.Xna.Framework.Color.Transparent, 1.0f, 1);
                    }
                    else
                    {
                        GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.Stencil | ClearOptions.DepthBuffer, Microsoft.Xna.Framework.Color.Transparent, 1.0f, 1);
                    }
                }
                catch (Exception e)
                { }

                //Go through all the screens, and have them draw all their objects
                foreach (GameScreen screen in depthSortedScreens)
                {
                    //Don't draw if it has been set to not draw for some reason.
                    if (screen != null && !screen.AlreadyDrawn && screen.Visible)
                    {
                        //starts a new drawstack object (new renderlist, etc.)
                        PushRenderStack(DrawStackObject.RenderTargetOptions.Same, null, DrawStackObject.ScissorRectOptions.NoScissorRect, null, DrawStackObject.WorldViewProjOptions.DefaultWorldViewProj, null);
                        // Each screen gets its own stack level on the same target with no scissor
                        // and the default matrix, so its draw calls queue into a fresh list.
                        try
                        {
                            // Exceptions are swallowed, so PopRenderStack still runs and the stack
                            // stays balanced.
                            screen.Draw(out SortedList<float, IDrawingObject> collidingItems, RenderType);
                        }
                        catch (Exception e)
                        {
                        }
                        // Discards this screen's level; anything still queued there is dropped.
                        PopRenderStack();
                    }
                }

                // Empties the base level so objects queued outside any screen are not carried into
                // the next frame.
                _CurrentRenderStackObject.RenderList.Clear();

                //Reset the drawn flags on all screens
                foreach (GameScreen screen in depthSortedScreens)
                {
                    if (screen != null)
                    {
                        // Drawn flags are reset after the frame, ready for the next one.
                        screen.ResetAlreadyFlags();
                    }
                }
            }

            #region Do a capture and save this frame to disk
            //Render the rendertarget to the backbuffer, saving the image to a file
            if (_CaptureNextAndSaveFlag)
            {
                try
                {
                    // Cleared before the nested Draw below, which would otherwise start another
                    // capture and recurse.
                    _CaptureNextAndSaveFlag = false;

                    /****************************************/
                    //SECOND CAPTURE PROCESS
                    /****************************************/
                    _ResetAlreadyDrawnFlags = true;
                    _CurrentlyRenderingScreenCap = true;
                    // Same size as the back buffer, with no depth buffer and contents discarded
                    // between uses.
                    _CurrentScreenCapRT = new RenderTarget2D( GraphicsDevice, GraphicsDevice.PresentationParameters.BackBufferWidth, GraphicsDevice.PresentationParameters.BackBufferHeight, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
                    // Subsequent drawing goes into the capture target at the default matrix, with
                    // no scissor.
                    PushRenderStack(DrawStackObject.RenderTargetOptions.New, _CurrentScreenCapRT, DrawStackObject.ScissorRectOptions.NoScissorRect, null, DrawStackObject.WorldViewProjOptions.DefaultWorldViewProj, null);
                    
                    // Setting this while capturing lets panel transforms keep ScreenMatrix, so the
                    // capture matches what the screen shows.
                    _LastScreenCapTexture = _CurrentScreenCapRT; // needed for certain renderbyrendertarget situations.
                    // Redraws the whole frame into the capture target; the nested call clears the
                    // target and serves no capture itself, because both flags are already clear.
                    Draw(gameTime, RenderType, true);

                    PopRenderStack();
                    _CurrentlyRenderingScreenCap = false;
                    _CurrentScreenCapRT = null;

                    // ScreencapInfo is a struct, so the save routine receives a copy; the caller
                    // clears its own copy afterwards.
                    ScreencapInfo screencap = new ScreencapInfo();
                    screencap.Tex = _LastScreenCapTexture;
                    screencap.Filename = _CaptureFileName;

                    _LastScreenCapTexture = null;

                    // The file is written synchronously before Draw returns.
                    SaveTextureThreadBody(screencap);
                    screencap.Tex = null;
                }
                catch (Exception e)
                {
                    // Any capture failure is logged with the target file name and the frame
                    // continues.
                    _DebugLogger.Error(string.Format("Catching exception in GameEngine::Draw() while trying to capture a screen shot. Filename was:{0}\nException Message: {1}\n", _CaptureFileName, e.Message));
                }
                finally
                {
                    // Output always returns to the back buffer, whether or not the capture
                    // succeeded.
                    GraphicsDevice.SetRenderTarget(null);
                }
            }
            #endregion

            #region Copy this frame to the RenderTarget2D object for grabbing and displaying, while doing our normal rendering.
            if (_CaptureNextFlag)
            {
                try
                {
                    // Cleared before the nested Draw so the redraw does not start another capture.
                    _CaptureNextFlag = false;

                    /****************************************/
                    //FIRST CAPTURE PROCESS
                    /****************************************/
                    _ResetAlreadyDrawnFlags = true;
                    _CurrentScreenCapRT = new RenderTarget2D(GraphicsDevice, GraphicsDevice.PresentationParameters.BackBufferWidth, GraphicsDevice.PresentationParameters.BackBufferHeight, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
                    _CurrentlyRenderingScreenCap = true;
                    PushRenderStack(DrawStackObject.RenderTargetOptions.New, _CurrentScreenCapRT, DrawStackObject.ScissorRectOptions.NoScissorRect, null, DrawStackObject.WorldViewProjOptions.DefaultWorldViewProj, null);
                    
                    // The texture stays in _LastScreenCapTexture after this block, available
                    // through ScreenCapTexture until ClearScreenCapTexture disposes it.
                    _LastScreenCapTexture = _CurrentScreenCapRT; // needed for certain renderbyrendertarget situations.

                    // Redraws the whole frame into the capture target.
                    Draw(gameTime, RenderType, true);

                    PopRenderStack();
                    _CurrentlyRenderingScreenCap = false;
                    _CurrentScreenCapRT = null;
                }
                catch (Exception e)
                {
                    _DebugLogger.Error(string.Format("Catching exception in GameEngine::Draw() while trying to capture a screen shot. Filename was:{0}\nException Message: {1}\n", _CaptureFileName, e.Message));
                }
            }
            #endregion          
        }

        public bool CurrentlyRenderingScreenCap
        {
            get
            {
                // True only while the nested capture Draw runs.
                return _CurrentlyRenderingScreenCap;
            }
        }

        public void DrawRenderList(out bool doNotBlendEnabled, out SortedList<float, IDrawingObject> doNotBlendList)
        {
            // Draws the current level's list; the outputs report DoNotBlend objects encountered
            // along the way.
            DrawRenderList(_CurrentRenderStackObject.RenderList, out doNotBlendEnabled, out doNotBlendList);
        }

        /// <summary>
        /// This function sets the things that need to be drawn later to be drawn with whatever do not blend state we have enabled.
        /// </summary>
        public void AddToDoNotBlendList(ref SortedList<float, IDrawingObject> sortedList, DrawingObject item)
        {
            // A null item is ignored.
            if (item == null)
            {
                return;
            }

            if (sortedList == null)
            {
                // Created on first use with its own depth comparer.
                sortedList = new SortedList<float, IDrawingObject>(new CommonShared.DepthSorter());
            }

            //Add it to the sorting list and move on
            try
            { 
                // An add the list rejects, such as a key its comparer treats as a duplicate, is
                // logged and the item is left out.
                sortedList.Add(item.layerDepth, item);
            }
            catch (Exception e)
            {
                _DebugLogger.Error("Exception in AddToDoNotBlendList ", e);
            }
        }

        /// <summary>
        /// This functions sorts a list of drawing objects and draws them in order on the screen, after a flush of the batch.
        /// </summary>
        /// <param name="doNotBlendObjects"></param>
        public void DrawDoNotBlendList(SortedList<float, IDrawingObject> doNotBlendObjects)
        {
            // Reuses the normal drawing path; the DoNotBlend outputs of this second pass are
            // discarded.
            DrawRenderList(doNotBlendObjects, out bool notNeeded, out SortedList<float, IDrawingObject> noNeeded);
        } 

        protected bool ConcatParentPanelMatrixes(DrawingObject drawingObject, out Matrix finalMatrix)
        {
            bool transparent = false;
            // Objects without a panel use ScreenMatrix as is and keep their color and depth.
            if (drawingObject.Panel != null)
            {
                // Starts from the object's own panel and multiplies in each ancestor's matrix and
                // color.
                Vector4 concatenatedColor = drawingObject.Panel.ScreenComponentColor.ToVector4();
                Matrix concatenatedMatrix = drawingObject.Panel.PanelMatrix;
                PanelScaler parentPanel = drawingObject.Panel.ParentScaler;
                float layerDepth = drawingObject.layerDepth;
                while (parentPanel != null)
                {
                    // Any hidden ancestor makes the object count as transparent, so it is skipped.
                    if(parentPanel.Visible == false)
                    {
                        transparent = true;
                        break;
                    }
                    // Each ancestor nests the depth inside its own: object depth 0.5 under a
                    // parent at 0.3 becomes 0.305, and under a grandparent at 0.2 it becomes
                    // 0.20305.
                    layerDepth = parentPanel.Depth + (layerDepth / 100.0F);
                    concatenatedMatrix *= parentPanel.PanelMatrix;
                    concatenatedColor *= parentPanel.ScreenComponentColor.ToVector4();

                    
                    if (parentPanel != null)
                        parentPanel = parentPanel.ParentScaler;

                }

                // The object itself is changed, so running this twice on the same object would
                // nest the depth and tint twice.
                drawingObject.layerDepth = layerDepth;
                // ScreenMatrix applies only when drawing to the back buffer or the screenshot
                // target; other render targets receive panel coordinates unscaled.
                if (_CurrenRenderTarget == null || _CurrenRenderTarget == _LastScreenCapTexture)
                {
                    finalMatrix = concatenatedMatrix * ScreenMatrix;
                }
                else
                {
                    finalMatrix = concatenatedMatrix;
                }

                // The object's color is tinted by the accumulated panel color.
                Vector4 tmpColor = drawingObject.color.ToVector4() * concatenatedColor;
                if(drawingObject.PremultipliedAlpha)
                {               
                    // For premultiplied content the color channels are also scaled by the
                    // accumulated alpha, keeping them consistent with the alpha.
                    tmpColor = new Vector4(tmpColor.X * concatenatedColor.W, tmpColor.Y * concatenatedColor.W, tmpColor.Z * concatenatedColor.W, tmpColor.W);
                }

                // A partly transparent object passes its alpha to its shader, but only when the
                // shader declares ShadowOpacity.
                if((tmpColor.W != 1.0f) && (drawingObject.shaderEffects != null))
                {
                    if( drawingObject.shaderEffects.Parameters.Any(a=>a.Name.Equals("ShadowOpacity")))
                    {
                        drawingObject.shaderEffects.Parameters["ShadowOpacity"].SetValue(tmpColor.W);
                    }
                }

                drawingObject.color = new Color(tmpColor);
                // A tint that drives alpha to 0 also counts as transparent, so the caller skips
                // drawing.
                if(drawingObject.color.A == 0)
                {
                    transparent = true;
                }
            }
            else
            {
                finalMatrix = ScreenMatrix;
            }

            return transparent;
        }

        /// <summary>
        /// This method concatenates a transform matrix for a drawing object.
        /// </summary>
        /// <param name="drawingObject"></param>
        /// <param name="finalMatrix"></param>
        /// <returns></returns>
        protected Matrix CalculateCompleteDrawingObjectMatrix(DrawingObject drawingObject, Matrix finalMatrix)
        {
            // Pivot transform around position plus origin; with no rotation or scale the net
            // effect is a shift by minus origin.
            Matrix translationMatrix = Matrix.CreateTranslation(-(drawingObject.position.X + drawingObject.origin.X), -(drawingObject.position.Y + drawingObject.origin.Y), 0);
            Matrix rotationMatrix    = Matrix.CreateRotationZ(drawingObject.rotation);
            Matrix scaleMatrix       = Matrix.CreateScale(drawingObject.scale.X, drawingObject.scale.Y, 1.0f);
            Matrix translationMatrix2 = Matrix.CreateTranslation(drawingObject.position.X, drawingObject.position.Y, 0);

            // Row-vector order: pivot, scale, rotate, move back, then panel and screen transform.
            return translationMatrix * scaleMatrix * rotationMatrix * translationMatrix2 * finalMatrix;
        }

        public void DrawRenderList(SortedList<float, IDrawingObject> renderList, out bool doNotBlendEnabled, out SortedList<float, IDrawingObject> doNotBlendList)
        {
            // Reported back so the caller knows whether any DoNotBlend object was seen.
            doNotBlendEnabled = false;
            doNotBlendList = null;

            // Visited in the list's key order.
            foreach (KeyValuePair<float, IDrawingObject> kvp in renderList)
            {
                // Every entry must be a DrawingObject; another IDrawingObject type makes this cast
                // throw.
                DrawingObject currentDrawingObject = (DrawingObject)kvp.Value;
                DrawingObject.DrawObjectType drawType = currentDrawingObject.DrawType;

                switch (drawType)
                {
                    #region Sprite
                    case DrawingObject.DrawObjectType.Sprite:

                        SpriteObject spriteObject = ((SpriteObject)currentDrawingObject);
                        // The device state is saved first so the Clip and SaveGraphicsState
                        // options can restore it afterwards.
                        Rectangle scissorBeforeSprite = GraphicsDevice.ScissorRectangle;
                        BlendState blendBeforeSprite = GraphicsDevice.BlendState;
                        DepthStencilState depthStencilBeforeSprite = GraphicsDevice.DepthStencilState;
                        RasterizerState rasterizerBeforeSprite = GraphicsDevice.RasterizerState;
                        SamplerState samplerBeforeSprite = GraphicsDevice.SamplerStates[0];

                        // A true result means a hidden ancestor or zero alpha, and the sprite is
                        // skipped.
                        if (!ConcatParentPanelMatrixes(currentDrawingObject, out Matrix finalMatrix))
                        {
                            RectangleF sourceRect;
                            // Without a source rectangle the whole texture is drawn.
                            if (!spriteObject.sourceRectangle.HasValue)
                            {
                                sourceRect = new RectangleF(0, 0, spriteObject.texture.Width, spriteObject.texture.Height);
                            }
                            else
                            {
                                sourceRect = (RectangleF)spriteObject.sourceRectangle;
                            }

                            Matrix completeMatrix = CalculateCompleteDrawingObjectMatrix(currentDrawingObject, finalMatrix);

                            // Builds a four-corner strip sized to the source rectangle, already
                            // transformed to output coordinates.
                            VertexPositionColorTexture[] spriteVertices = CreateVertexPositionColorTextureArray(spriteObject, sourceRect, spriteObject.texture, completeMatrix);

                            //Set up the  state.  Lots of undefined behavior happens if we don't do this
                            if (spriteObject.StencilState != null)
                            {
                                GraphicsDevice.DepthStencilState = spriteObject.StencilState;
                            }
                            else
                            {
                                GraphicsDevice.DepthStencilState = _DefaultDepthStencilState;
                            }
                            
                            // DoNotBlend draws opaque and is also collected so the caller can draw
                            // it again later.
                            if (spriteObject.DoNotBlend)
                            {
                                GraphicsDevice.BlendState = _DoNotBlendState;

                                //Is going to hurt speed at some point in the near future
                                doNotBlendEnabled = true;
                                AddToDoNotBlendList(ref doNotBlendList, spriteObject);
                            }
                            else if (spriteObject.PremultipliedAlpha)
                            {
                                GraphicsDevice.BlendState = BlendState.AlphaBlend;
                            }
                            else
                            {
                                GraphicsDevice.BlendState = _CurrentBlendState;
                            }

                            //default to NOT having "RenderforRenderTarget"
                            Effect currentEffect;
                               
                            // A custom shader must expose WorldViewProj and Texture parameters;
                            // the render-target matrix wins when set, otherwise the default matrix
                            // is used whether or not IgnoreWorldViewProj is set.
                            if (spriteObject.shaderEffects != null)
                            {
                                currentEffect = spriteObject.shaderEffects;
                                if (_CurrentRenderTargetWorldViewProj != null)
                                {
                                    currentEffect.Parameters["WorldViewProj"].SetValue((Matrix)_CurrentRenderTargetWorldViewProj);
                                }
                                else if (spriteObject.IgnoreWorldViewProj)
                                {
                                    currentEffect.Parameters["WorldViewProj"].SetValue(WorldViewProjMatrix);
                                }
                                else
                                {
                                    currentEffect.Parameters["WorldViewProj"].SetValue(WorldViewProjMatrix);
                                }
                                currentEffect.Parameters["Texture"].SetValue(spriteObject.texture);
                            }
                            else
                            {
                                currentEffect = _DefaultSpriteEffects;
                                // The default effect gets the render-target matrix only when one
                                // is active; otherwise it keeps the value SetRenderTarget last
                                // loaded.
                                if (_CurrentRenderTargetWorldViewProj != null)
                                {
                                    _DefaultSpriteWVPParam.SetValue((Matrix)_CurrentRenderTargetWorldViewProj);
                                }
                                _DefaultSpriteTextureParam.SetValue(spriteObject.texture);
                            }

                            // Unclipped sprites lift the scissor to the full rectangle only for
                            // this draw.
                            if (!spriteObject.Clip)
                            {
                                GraphicsDevice.ScissorRectangle = NoScissorRect;
                            }
                            // Linear clamped sampling smooths scaled or cut edges.
                            if (spriteObject.FeatherScreenEdge)
                            {
                                GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;
                            }

                            foreach (EffectPass pass in currentEffect.CurrentTechnique.Passes)
                            {
                                pass.Apply();
                                // A failing draw is logged per pass and drawing continues.
                                try
                                {
                                    GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, spriteVertices, 0, 2);
                                }
                                catch (Exception e)
                                {
                                    _DebugLogger.Error(e);
                                }
                            }

                            // The scissor saved before the sprite is restored even without
                            // SaveGraphicsState.
                            if (!spriteObject.Clip)
                            {
                                GraphicsDevice.ScissorRectangle = scissorBeforeSprite;
                            }
                            // Blend, depth-stencil, rasterizer and sampler states go back to the
                            // values captured before this sprite.
                            if (spriteObject.SaveGraphicsState)
                            {
                                GraphicsDevice.BlendState = blendBeforeSprite;
                                GraphicsDevice.DepthStencilState = depthStencilBeforeSprite;
                                GraphicsDevice.RasterizerState = rasterizerBeforeSprite;
                                GraphicsDevice.SamplerStates[0] = samplerBeforeSprite;
                            }
                        }

                        break;
                    #endregion

                    #region Sprite2
                    case DrawingObject.DrawObjectType.Sprite2:
                        SpriteObject2 spriteObject2 = ((SpriteObject2)currentDrawingObject);

                        // Same steps as the Sprite branch, without the Clip, FeatherScreenEdge and
                        // SaveGraphicsState options.
                        if (!ConcatParentPanelMatrixes(currentDrawingObject, out Matrix finalMatrix2))
                        {
                            RectangleF sourceRect;
                            if (!spriteObject2.sourceRectangle.HasValue)
                            {
                                sourceRect = new RectangleF(0, 0, spriteObject2.texture.Width, spriteObject2.texture.Height);
                            }
                            else
                            {
                                sourceRect = (RectangleF)spriteObject2.sourceRectangle;
                            }

                            Matrix completeMatrix = CalculateCompleteDrawingObjectMatrix(currentDrawingObject, finalMatrix2);
                            // The quad takes the object's explicit width and height, while the UVs
                            // still come from the source rectangle.
                            VertexPositionColorTexture[] spriteVertices = CreateVertexPositionColorTextureArray2(spriteObject2, sourceRect, spriteObject2.texture, spriteObject2.Width, spriteObject2.Height, completeMatrix);

                            //Set up the  state.  Lots of undefined behavior happens if we don't do this
                            if (spriteObject2.StencilState != null)
                            {
                                GraphicsDevice.DepthStencilState = spriteObject2.StencilState;
                            }
                            else
                            {
                                GraphicsDevice.DepthStencilState = _DefaultDepthStencilState;
                            }

                            if (spriteObject2.DoNotBlend)
                            {
                                GraphicsDevice.BlendState = _DoNotBlendState;

                                //Is going to hurt speed at some point in the near future
                                doNotBlendEnabled = true;
                                AddToDoNotBlendList(ref doNotBlendList, spriteObject2);
                            }
                            else if (spriteObject2.PremultipliedAlpha)
                            {
                                GraphicsDevice.BlendState = BlendState.AlphaBlend;
                            }
                            else
                            {
                                GraphicsDevice.BlendState = _CurrentBlendState;
                            }

                            //default to NOT having "RenderforRenderTarget"
                            Effect currentEffect;

                            if (spriteObject2.shaderEffects != null)
                            {
                                currentEffect = spriteObject2.shaderEffects;
                                if (_CurrentRenderTargetWorldViewProj != null)
                                {
                                    currentEffect.Parameters["WorldViewProj"].SetValue((Matrix)_CurrentRenderTargetWorldViewProj);
                                }
                                else if (spriteObject2.IgnoreWorldViewProj)
                                {
                                    currentEffect.Parameters["WorldViewProj"].SetValue(WorldViewProjMatrix);
                                }
                                else
                                {
                                    currentEffect.Parameters["WorldViewProj"].SetValue(WorldViewProjMatrix);
                                }
                                currentEffect.Parameters["Texture"].SetValue(spriteObject2.texture);
                            }
                            else
                            {
                                currentEffect = _DefaultSpriteEffects;
                                if (_CurrentRenderTargetWorldViewProj != null)
                                {
                                    _DefaultSpriteWVPParam.SetValue((Matrix)_CurrentRenderTargetWorldViewProj);
                                }
                                _DefaultSpriteTextureParam.SetValue(spriteObject2.texture);
                            }

                            foreach (EffectPass pass in currentEffect.CurrentTechnique.Passes)
                            {
                                pass.Apply();
                                try
                                {
                                    GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, spriteVertices, 0, 2);
                                }
                                catch (Exception e)
                                {
                                    _DebugLogger.Error(e);
                                }
                            }
                        }
                        break;
                    #endregion
                    
                    #region Text
                    case DrawingObject.DrawObjectType.Text:

                        TextObject textObject = ((TextObject)currentDrawingObject);
                        Matrix finalMatrix3;
                        // Set when an ancestor panel is hidden; the string is then skipped.
                        bool textNeedsToTurnTransparent = false;

                        Effect effectToUse;
                        //Checkout our effects
                        if (textObject.shaderEffects != null)
                        {
                            effectToUse = textObject.shaderEffects;
                        }
                        else
                        {
                            //Finally, the default shader.
                            effectToUse = _DefaultTextEffects;
                            if (_CurrentRenderTargetWorldViewProj != null)
                            {
                                _DefaultTextWVPParam.SetValue((Matrix)_CurrentRenderTargetWorldViewProj);
                            }
                            else
                            {
                                _DefaultTextWVPParam.SetValue(WorldViewProjMatrix);
                            }
                        }
                        // The first pass of the chosen effect is applied before the sprite batch
                        // starts.
                        effectToUse.CurrentTechnique.Passes[0].Apply();   

                        //Check out respective blend states  
                        BlendState batchBlendState = BlendState.AlphaBlend;                              
                        if (textObject.DoNotBlend)
                        {
                            batchBlendState = _DoNotBlendState;
                            doNotBlendEnabled = true;
                            AddToDoNotBlendList(ref doNotBlendList, textObject);
                        }
                        else
                        {
                            batchBlendState = BlendState.AlphaBlend;
                        }

                        // Text walks its panel chain here instead of through
                        // ConcatParentPanelMatrixes, because the transform goes to the sprite
                        // batch rather than into vertices.
                        if (textObject.Panel != null)
                        {
                            Matrix concatenatedMatrix = textObject.Panel.PanelMatrix;
                            PanelScaler parentPanel = textObject.Panel.ParentScaler;
                            Vector4 concatenatedColor = Color.White.ToVector4();
                            if(textObject.Panel != null)
                            {
                                concatenatedColor = (textObject.Panel.ScreenComponentColor.ToVector4());
                            }
                            float layerDepth = textObject.layerDepth;
                            while (parentPanel != null)
                            {
                                if( parentPanel.Visible == false)
                                {
                                    textNeedsToTurnTransparent = true;
                                    break;
                                }
                                // Same depth nesting as ConcatParentPanelMatrixes: each ancestor
                                // puts its depth in front of the text's depth divided by 100.
                                layerDepth = parentPanel.Depth + (layerDepth / 100.0F);
                                concatenatedMatrix *= parentPanel.PanelMatrix;
                                concatenatedColor *= (parentPanel.ScreenComponentColor.ToVector4());
                                if (parentPanel != null)
                                {
                                    parentPanel = parentPanel.ParentScaler;
                                }

                            }

                            // Screen scaling applies only to the back buffer and the screenshot
                            // target.
                            if (_CurrenRenderTarget == null || _CurrenRenderTarget == _LastScreenCapTexture)
                            {
                                finalMatrix3 = concatenatedMatrix * ScreenMatrix;
                            }
                            else
                            {
                                finalMatrix3 = concatenatedMatrix;
                            }

                            textObject.layerDepth = layerDepth;

                            // The tinted color is converted to premultiplied form, so a zero alpha
                            // also zeroes the color channels.
                            Vector4 tempColor = textObject.color.ToVector4() * concatenatedColor;
                            //We're premult alpha, need to turn color.rgb to 0 if alpha is zero, so we can just multiply colors               
                            textObject.color = new Color(Color.FromNonPremultiplied(tempColor).ToVector4());

                            // Leaving before Begin means no End is needed for skipped strings.
                            if ((textObject.color.A == 0) || textNeedsToTurnTransparent)
                            {
                                break;
                            }

                            DepthStencilState tempDsState = _DefaultDepthStencilState;
                            if (textObject.StencilState != null)
                            {
                                tempDsState = textObject.StencilState;
                            }

                            // Immediate mode draws each string right away with anisotropic clamped
                            // sampling, the default rasterizer state and the panel transform as
                            // the batch matrix.
                            _SpriteBatch.Begin(SpriteSortMode.Immediate, batchBlendState, SamplerState.AnisotropicClamp, tempDsState, _DefaultRasterizerState, textObject.shaderEffects, finalMatrix3);
                        }
                        else
                        {
                            DepthStencilState tempDsState = _DefaultDepthStencilState;
                            if (textObject.StencilState != null)
                            {
                                tempDsState = textObject.StencilState;
                            }

                            // Text without a panel uses ScreenMatrix as the batch matrix, whether
                            // or not a render target is active.
                            _SpriteBatch.Begin(SpriteSortMode.Immediate, batchBlendState, SamplerState.AnisotropicClamp, tempDsState, _DefaultRasterizerState, textObject.shaderEffects, ScreenMatrix);
                        }

                        if (textNeedsToTurnTransparent == false)
                        {
                            // Drawn with the text's own position, rotation, origin, scale and
                            // depth; the panel transform comes from the batch matrix.
                            _SpriteBatch.DrawString(textObject.spriteFont, textObject.text, textObject.position, textObject.color, textObject.rotation, textObject.origin, textObject.scale, textObject.effects, textObject.layerDepth);

                            _SpriteBatch.End();
                            // The batch left its own sampler installed, so slot 0 goes back to the
                            // engine default.
                            RestoreSamplerState();
                        }
                        #endregion
                        break;

                    #region Rect
                    case DrawingObject.DrawObjectType.Rect:

                        RectObject rectObject = ((RectObject)currentDrawingObject);
                        // ConcatParentPanelMatrixes always runs first; a DoNotBlend rectangle is
                        // drawn even when it counts as transparent, so it can still write opaque
                        // pixels or stencil.
                        if (!ConcatParentPanelMatrixes(currentDrawingObject, out Matrix finalMatrix4) || rectObject.DoNotBlend)
                        {
                            
                            Matrix completeMatrix = CalculateCompleteDrawingObjectMatrix(currentDrawingObject, finalMatrix4);
                            // Four colored corners sized by the rectangle's width and height.
                            VertexPositionColor[] rectVertices = VertexPositionColors(rectObject, completeMatrix);

                            //Set up the  state.  Lots of undefined behavior happens if we don't do this
                            if (rectObject.StencilState != null)
                            {
                                GraphicsDevice.DepthStencilState = rectObject.StencilState;
                            }
                            else
                            {
                                GraphicsDevice.DepthStencilState = _DefaultDepthStencilState;
                            }

                            if (rectObject.DoNotBlend)
                            {
                                GraphicsDevice.BlendState = _DoNotBlendState;
                                doNotBlendEnabled = true;
                                AddToDoNotBlendList(ref doNotBlendList, rectObject);
                            }
                            else
                            {
                                GraphicsDevice.BlendState = _CurrentBlendState;
                            }

                            Effect currentEffect;
                            if (rectObject.shaderEffects != null)
                            {
                                currentEffect = rectObject.shaderEffects;
                            }
                            else
                            {
                                // The default rect effect gets the render-target matrix when one
                                // is active, otherwise the default matrix.
                                currentEffect = _DefaultRectEffects;
                                if (_CurrentRenderTargetWorldViewProj != null)
                                {
                                    _DefaultRectWVPParam.SetValue((Matrix)_CurrentRenderTargetWorldViewProj);
                                }
                                else
                                {
                                    _DefaultRectWVPParam.SetValue(WorldViewProjMatrix);
                                }
                            }

                            foreach (EffectPass pass in currentEffect.CurrentTechnique.Passes)
                            {
                                pass.Apply();
                                try
                                {
                                    GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.TriangleStrip, rectVertices, 0, 2);
                                }
                                catch (Exception e)
                                {
                                    _DebugLogger.Error(e);
                                }
                            }
                        }

                        break;
                    #endregion

                    #region Ellipse
                    case DrawingObject.DrawObjectType.Ellipse:
                        EllipseObject ellipseObject = (EllipseObject)currentDrawingObject;

                        if (!ConcatParentPanelMatrixes(currentDrawingObject, out Matrix finalMatrix5))
                        {
                            Matrix completeMatrix = CalculateCompleteDrawingObjectMatrix(currentDrawingObject, finalMatrix5);
                            // With no texture, the UVs span 0 to 1 across the quad, so the ellipse
                            // shader sees the whole quad as its drawing area.
                            VertexPositionColorTexture[] rectVertices = CreateVertexPositionColorTextureArray(ellipseObject, new RectangleF(0, 0, ellipseObject.Width, ellipseObject.Height), null, completeMatrix);

                            //Set up the  state.  Lots of undefined behavior happens if we don't do this
                            if (ellipseObject.StencilState != null)
                            {
                                GraphicsDevice.DepthStencilState = ellipseObject.StencilState;
                            }
                            else
                            {
                                GraphicsDevice.DepthStencilState = _DefaultDepthStencilState;
                            }

                            if (ellipseObject.DoNotBlend)
                            {
                                GraphicsDevice.BlendState = _DoNotBlendState;
                                doNotBlendEnabled = true;
                                AddToDoNotBlendList(ref doNotBlendList, ellipseObject);
                            }
                            else
                            {
                                // Ellipses use non-premultiplied blending unless DoNotBlend is
                                // set.
                                GraphicsDevice.BlendState = BlendState.NonPremultiplied;
                            }

                            Effect currentEffect;
                            if (ellipseObject.shaderEffects != null)
                            {
                                currentEffect = ellipseObject.shaderEffects;
                            }
                            else
                            {
                                // Size after transformation, taken from the top-left and
                                // bottom-right corners: an unrotated 100 by 50 ellipse at scale 1
                                // gives 100 and 50. Under rotation this is the corners' extent
                                // rather than the true size.
                                Single ellipseWidth = Math.Abs(rectVertices[1].Position.X - rectVertices[2].Position.X);
                                Single ellipseHeight = Math.Abs(rectVertices[1].Position.Y - rectVertices[2].Position.Y);

                                // A non-zero PartialEllipse selects the partial effect and is
                                // passed on to it as an int.
                                if (ellipseObject.PartialEllipse > 0)
                                {
                                    currentEffect = _DefaultPartialEllipseEffects;
                                    if (_CurrentRenderTargetWorldViewProj != null)
                                    {
                                        _DefaultPartialEllipseWVPParam.SetValue((Matrix)_CurrentRenderTargetWorldViewProj);
                                    }
                                    else
                                    {
                                        _DefaultPartialEllipseWVPParam.SetValue(WorldViewProjMatrix);
                                    }
                                    // The filled flag picks the filled or the outline technique on
                                    // the partial effect.
                                    if (ellipseObject.filled)
                                    {
                                        _DefaultPartialEllipseEffects.CurrentTechnique = _DefaultPartialEllipseEffects.Techniques["QuarterCircleFilled"];
                                    }
                                    else
                                    {
                                        _DefaultPartialEllipseEffects.CurrentTechnique = _DefaultPartialEllipseEffects.Techniques["QuarterCircle"];
                                    }
                                    _DefaultPartialEllipseLineThicknessParam.SetValue(ellipseObject.lineThickness);
                                    _DefaultPartialEllipseWidthParam.SetValue(ellipseWidth);
                                    _DefaultPartialEllipseHeightParam.SetValue(ellipseHeight);
                                    _DefaultPartialEllipsePartialParam.SetValue((int)ellipseObject.PartialEllipse);
                                }
                                else
                                {
                                    // Whole ellipses use the full-ellipse effect with the same
                                    // matrix and technique choice.
                                    currentEffect = _DefaultEllipseEffects;
                                    if (_CurrentRenderTargetWorldViewProj != null)
                                    {
                                        _DefaultEllipseWVPParam.SetValue((Matrix)_CurrentRenderTargetWorldViewProj);
                                    }
                                    else
                                    {
                                        _DefaultEllipseWVPParam.SetValue(WorldViewProjMatrix);
                                    }
                                    if (ellipseObject.filled)
                                    {
                                        _DefaultEllipseEffects.CurrentTechnique = _DefaultEllipseEffects.Techniques["CircleFilled"];
                                    }
                                    else
                                    {
                                        _DefaultEllipseEffects.CurrentTechnique = _DefaultEllipseEffects.Techniques["Circle"];
                                    }
                                    _DefaultEllipseLineThicknessParam.SetValue(ellipseObject.lineThickness);
                                    _DefaultEllipseWidthParam.SetValue(ellipseWidth);
                                    _DefaultEllipseHeightParam.SetValue(ellipseHeight);
                                }
                            }
                            foreach (EffectPass pass in currentEffect.CurrentTechnique.Passes)
                            {
                                pass.Apply();
                                try
                                {
                                    GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, rectVertices, 0, 2);
                                }
                                catch (Exception e)
                                {
                                    _DebugLogger.Error(e);
                                }
                            }
                        }
                        break;
                    #endregion

                    #region Model3D
                    case DrawingObject.DrawObjectType.Model3D:
                        Model3DObject model3dObject = ((Model3DObject)currentDrawingObject);

                        if (!ConcatParentPanelMatrixes(currentDrawingObject, out Matrix finalMatrix7))
                        {
                            // DoNotBlend models draw opaque and are collected like the other
                            // types; others use non-premultiplied blending.
                            if (model3dObject.DoNotBlend)
                            {
                                GraphicsDevice.BlendState = _DoNotBlendState;
                                doNotBlendEnabled = true;
                                AddToDoNotBlendList(ref doNotBlendList, model3dObject);
                            }
                            else
                            {
                                GraphicsDevice.BlendState = BlendState.NonPremultiplied;
                            }

                            Matrix completeMatrix = CalculateCompleteDrawingObjectMatrix(currentDrawingObject, finalMatrix7);

                            // Clears only the depth buffer, so this model is not hidden by depth
                            // written by earlier models.
                            if (model3dObject.clearZBuffer)
                            {
                                GraphicsDevice.Clear(ClearOptions.DepthBuffer, Microsoft.Xna.Framework.Color.Transparent, 1.0f, 0);
                            }

                            if (model3dObject.component != null)
                            {
                                // The component draws itself with the complete transform.
                                model3dObject.component.SortedDrawHelper(ref completeMatrix);
                            }
                        }
                        break;
                    #endregion

                    #region Video
                    case DrawingObject.DrawObjectType.Video:

                        VideoObject videoObject = ((VideoObject)currentDrawingObject);

                        if (!ConcatParentPanelMatrixes(currentDrawingObject, out Matrix finalMatrix8))
                        {
                            if ((videoObject.retriever != null) == false)
                                return;

                            // The current frame is fetched at draw time; the source rectangle
                            // defaults to the whole frame.
                            Texture2D videoTexture = videoObject.retriever.GetCurrentVideoTexture();

                            RectangleF sourceRect;
                            if (!videoObject.sourceRectangle.HasValue)
                            {
                                sourceRect = new RectangleF(0, 0, videoTexture.Width, videoTexture.Height);
                            }
                            else
                            {
                                sourceRect = (RectangleF)videoObject.sourceRectangle;
                            }

                            Matrix completeMatrix = CalculateCompleteDrawingObjectMatrix(currentDrawingObject, finalMatrix8);

                            // From here on the frame is drawn exactly like a sprite.
                            VertexPositionColorTexture[] spriteVertices = CreateVertexPositionColorTextureArray(videoObject, sourceRect, videoTexture, completeMatrix);

                            //Set up the  state.  Lots of undefined behavior happens if we don't do this
                            if (videoObject.StencilState != null)
                            {
                                GraphicsDevice.DepthStencilState = videoObject.StencilState;
                            }
                            else
                            {
                                GraphicsDevice.DepthStencilState = _DefaultDepthStencilState;
                            }

                            if (videoObject.DoNotBlend)
                            {
                                GraphicsDevice.BlendState = _DoNotBlendState;

                                //Is going to hurt speed at some point in the near future
                                doNotBlendEnabled = true;
                                AddToDoNotBlendList(ref doNotBlendList, videoObject);
                            }
                            else if (videoObject.PremultipliedAlpha)
                            {
                                GraphicsDevice.BlendState = BlendState.AlphaBlend;
                            }
                            else
                            {
                                GraphicsDevice.BlendState = _CurrentBlendState;
                            }

                            //default to NOT having "RenderforRenderTarget"
                            Effect currentEffect;

                            if (videoObject.shaderEffects != null)
                            {
                                currentEffect = videoObject.shaderEffects;
                                if (_CurrentRenderTargetWorldViewProj != null)
                                {
                                    currentEffect.Parameters["WorldViewProj"].SetValue((Matrix)_CurrentRenderTargetWorldViewProj);
                                }
                                else if (videoObject.IgnoreWorldViewProj)
                                {
                                    currentEffect.Parameters["WorldViewProj"].SetValue(WorldViewProjMatrix);
                                }
                                else
                                {
                                    currentEffect.Parameters["WorldViewProj"].SetValue(WorldViewProjMatrix);
                                }
                                currentEffect.Parameters["Texture"].SetValue(videoTexture);
                            }
                            else
                            {
                                currentEffect = _DefaultSpriteEffects;
                                if (_CurrentRenderTargetWorldViewProj != null)
                                {
                                    _DefaultSpriteWVPParam.SetValue((Matrix)_CurrentRenderTargetWorldViewProj);
                                }
                                _DefaultSpriteTextureParam.SetValue(videoTexture);
                            }

                            foreach (EffectPass pass in currentEffect.CurrentTechnique.Passes)
                            {
                                pass.Apply();
                                try
                                {
                                    GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, spriteVertices, 0, 2);
                                }
                                catch (Exception e)
                                {
                                    _DebugLogger.Error(e);
                                }
                            }
                        }

                        break;
                    #endregion
                }
            }
        }

        private static VertexPositionColor[] VertexPositionColors(RectObject rectobj, Matrix complete)
        {
            //position is top left of the screen
            Vector3 transformedPosition = new Vector3(rectobj.position.X, rectobj.position.Y + rectobj.Height, rectobj.layerDepth);
            transformedPosition = Vector3.Transform(transformedPosition, complete);
            // Corner order bottom-left, top-left, bottom-right, top-right forms two triangles as a
            // strip.
            VertexPositionColor[] rectVertices = new VertexPositionColor[]
                    {
                        new VertexPositionColor(transformedPosition, rectobj.color),
                        new VertexPositionColor(),
                        new VertexPositionColor(),
                        new VertexPositionColor()
                    };

            transformedPosition = new Vector3(rectobj.position.X, rectobj.position.Y, rectobj.layerDepth);
            transformedPosition = Vector3.Transform(transformedPosition, complete);
            rectVertices[1] = new VertexPositionColor(transformedPosition, rectobj.color);

            transformedPosition = new Vector3(rectobj.position.X + rectobj.Width, rectobj.position.Y + rectobj.Height, rectobj.layerDepth);
            transformedPosition = Vector3.Transform(transformedPosition, complete);
            rectVertices[2] = new VertexPositionColor(transformedPosition, rectobj.color);

            transformedPosition = new Vector3(rectobj.position.X + rectobj.Width, rectobj.position.Y, rectobj.layerDepth);
            transformedPosition = Vector3.Transform(transformedPosition, complete);
            rectVertices[3] = new VertexPositionColor(transformedPosition, rectobj.color);

            return rectVertices;
        }

        private VertexPositionColorTexture[] CreateVertexPositionColorTextureArray(DrawingObject drawingObject, RectangleF srcRect, Texture2D texture, Matrix complete)
        {
            Vector2 uv1, uv2, uv3, uv4;
            // With no texture the UVs span the quad from 0 to 1.
            if (texture == null)
            {
                uv1 = new Vector2(0.0F, 1.0F);
                uv2 = Vector2.Zero;
                uv3 = Vector2.One;
                uv4 = new Vector2(1.0F, 0.0F);
            }
            else
            {
                // UVs are source coordinates divided by texture size: source (64,0,64,64) on a 256
                // by 128 texture gives U 0.25 to 0.5 and V 0 to 0.5.
                uv1 = GetUV(texture, srcRect.Left, srcRect.Bottom);
                uv2 = GetUV(texture, srcRect.Left, srcRect.Top);
                uv3 = GetUV(texture, srcRect.Right, srcRect.Bottom);
                uv4 = GetUV(texture, srcRect.Right, srcRect.Top);
            }

            //position is top left of the screen
            Vector3 transformedPosition = new Vector3(drawingObject.position.X, drawingObject.position.Y + srcRect.Height, drawingObject.layerDepth);
            transformedPosition = Vector3.Transform(transformedPosition, complete);
            VertexPositionColorTexture[] spriteVertices = new VertexPositionColorTexture[]
                    {
                        new VertexPositionColorTexture(transformedPosition, drawingObject.color, uv1),
                        new VertexPositionColorTexture(),
                        new VertexPositionColorTexture(),
                        new VertexPositionColorTexture()
                    };

            transformedPosition = new Vector3(drawingObject.position.X, drawingObject.position.Y, drawingObject.layerDepth);
            transformedPosition = Vector3.Transform(transformedPosition, complete);
            spriteVertices[1] = new VertexPositionColorTexture(transformedPosition, drawingObject.color, uv2);

            transformedPosition = new Vector3(drawingObject.position.X + srcRect.Width, drawingObject.position.Y + srcRect.Height, drawingObject.layerDepth);
            transformedPosition = Vector3.Transform(transformedPosition, complete);
            spriteVertices[2] = new VertexPositionColorTexture(transformedPosition, drawingObject.color, uv3);

            transformedPosition = new Vector3(drawingObject.position.X + srcRect.Width, drawingObject.position.Y, drawingObject.layerDepth);
            transformedPosition = Vector3.Transform(transformedPosition, complete);
            spriteVertices[3] = new VertexPositionColorTexture(transformedPosition, drawingObject.color, uv4);

            return spriteVertices;
        }
        private VertexPositionColorTexture[] CreateVertexPositionColorTextureArray2(DrawingObject drawingObject, RectangleF srcRect, Texture2D texture, float width, float height, Matrix complete)
        {
            Vector2 uv1, uv2, uv3, uv4;
            if (texture == null)
            {
                uv1 = new Vector2(0.0F, 1.0F);
                uv2 = Vector2.Zero;
                uv3 = Vector2.One;
                uv4 = new Vector2(1.0F, 0.0F);
            }
            else
            {
                uv1 = GetUV(texture, srcRect.Left, srcRect.Bottom);
                uv2 = GetUV(texture, srcRect.Left, srcRect.Top);
                uv3 = GetUV(texture, srcRect.Right, srcRect.Bottom);
                uv4 = GetUV(texture, srcRect.Right, srcRect.Top);
            }

            //position is top left of the screen
            Vector3 transformedPosition = new Vector3(drawingObject.position.X, drawingObject.position.Y + height, drawingObject.layerDepth);
            transformedPosition = Vector3.Transform(transformedPosition, complete);
            VertexPositionColorTexture[] spriteVertices = new VertexPositionColorTexture[]
                    {
                        new VertexPositionColorTexture(transformedPosition, drawingObject.color, uv1),
                        new VertexPositionColorTexture(),
                        new VertexPositionColorTexture(),
                        new VertexPositionColorTexture()
                    };

            transformedPosition = new Vector3(drawingObject.position.X, drawingObject.position.Y, drawingObject.layerDepth);
            transformedPosition = Vector3.Transform(transformedPosition, complete);
            spriteVertices[1] = new VertexPositionColorTexture(transformedPosition, drawingObject.color, uv2);

            transformedPosition = new Vector3(drawingObject.position.X + width, drawingObject.position.Y + height, drawingObject.layerDepth);
            transformedPosition = Vector3.Transform(transformedPosition, complete);
            spriteVertices[2] = new VertexPositionColorTexture(transformedPosition, drawingObject.color, uv3);

            transformedPosition = new Vector3(drawingObject.position.X + width, drawingObject.position.Y, drawingObject.layerDepth);
            transformedPosition = Vector3.Transform(transformedPosition, complete);
            spriteVertices[3] = new VertexPositionColorTexture(transformedPosition, drawingObject.color, uv4);

            return spriteVertices;
        }
        #endregion

        public Point DisplayDimensions
        {
            get
            {
                // Window client size, 0 by 0 when no window is attached.
                int windowWidth = _WindowWidth;
                int windowHeight = _WindowHeight;

                return new Point(windowWidth, windowHeight);
            }
        }

        /// <summary>
        /// Obtains the scissor rectangle that is the screen for a gamescreen
        /// </summary>
        /// <param name="gameScreen"></param>
        /// <param name="renderingOnRenderTarget">Determines if some operations should use the _lastscrenCapTexture</param>
        /// <returns></returns>
        public Rectangle? GetGamescreenScissorRect(GameScreen gameScreen, bool renderingOnRenderTarget = false, Point? renderTargetDimensions = null, float borderThickness = 0.0F)
        {
            int windowWidth, windowHeight;
            // A given render target size replaces the window size as the clipping bounds.
            if (renderTargetDimensions.HasValue)
            {
                windowWidth = ((Point)renderTargetDimensions).X;
                windowHeight = ((Point)renderTargetDimensions).Y;
            }
            else
            {
                windowWidth = _WindowWidth;
                windowHeight = _WindowHeight;
            }

            // Screens with zero width or height get no rectangle.
            if(gameScreen.Width == 0 || gameScreen.Height == 0)
            {
                return null;
            }

            Matrix concatenatedPanelMatrix = Matrix.Identity;
            if (gameScreen.Panel != null)
            {
                Matrix concatenatedMatrix = gameScreen.Panel.PanelMatrix;
                PanelScaler parentPanel = gameScreen.Panel.ParentScaler;
                Vector4 concatenatedColor = Color.White.ToVector4();
                while (parentPanel != null)
                {
                    concatenatedMatrix = concatenatedMatrix * parentPanel.PanelMatrix;
                    concatenatedColor = concatenatedColor * parentPanel.ScreenComponentColor.ToVector4();
                    if (parentPanel != null)
                    {
                        parentPanel = parentPanel.ParentScaler;
                    }
                }

                //The localtoscreenmatrix is left out because we're in screen coordinates at this point.
                if (renderingOnRenderTarget)
                {
                    concatenatedPanelMatrix = concatenatedMatrix;
                }
                else
                {
                    concatenatedPanelMatrix = concatenatedMatrix * ScreenMatrix;
                }
            }
            else
            {
                concatenatedPanelMatrix = ScreenMatrix;
            }

            //quick calculation for scissor rect is to find out the minimum and max x and y points for the screen, and use that
            //for the scissor rect.
            Vector3[] cornerPositions = new Vector3[4];

            //Top Left
            Vector3 tempPos = new Vector3(0 - borderThickness, gameScreen.StartingHeight + borderThickness, gameScreen.Depth);
            tempPos = Vector3.Transform(tempPos, concatenatedPanelMatrix);
            cornerPositions[0] = tempPos;

            //Bottom Left
            tempPos = new Vector3((0) - borderThickness, (0) - borderThickness, gameScreen.Depth);
            tempPos = Vector3.Transform(tempPos, concatenatedPanelMatrix);
            cornerPositions[1] = tempPos;

            //Top Right
            tempPos = new Vector3(gameScreen.StartingWidth + borderThickness, gameScreen.StartingHeight + borderThickness, gameScreen.Depth);
            tempPos = Vector3.Transform(tempPos, concatenatedPanelMatrix);
            cornerPositions[2] = tempPos;

            //Bottom Right
            tempPos = new Vector3(gameScreen.StartingWidth + borderThickness, (0) - borderThickness, gameScreen.Depth);
            tempPos = Vector3.Transform(tempPos, concatenatedPanelMatrix);
            cornerPositions[3] = tempPos;

            #region Calculate Positions and Boundaries
            // Sorting the four transformed corners gives the bounding box, which also holds for
            // rotated screens.
            int[] sortedWidths = new int[] { (int)cornerPositions[0].X, (int)cornerPositions[1].X, (int)cornerPositions[2].X, (int)cornerPositions[3].X };
            Array.Sort(sortedWidths);
            int screenLeft = sortedWidths[0];

            int[] sortedHeights = new int[] { (int)cornerPositions[0].Y, (int)cornerPositions[1].Y, (int)cornerPositions[2].Y, (int)cornerPositions[3].Y };
            Array.Sort(sortedHeights);
            int screenTop = sortedHeights[0];

            // Width and height span the smallest to the largest corner value.
            int screenWidth = sortedWidths[3] - sortedWidths[0];
            int screenHeight = sortedHeights[3] - sortedHeights[0];
            #endregion

            //If it's completely off the screen, no scissor rect required
            if (screenLeft >= windowWidth)
            {
                return null;
            }

            if (screenTop >= windowHeight)
            {
                return null;
            }

            //We're going to cut off the screen somehow, so fix the scissor rect.
            if (screenLeft < 0)
            {
                // For example, left -50 with width 200 clamps to left 0 with width 150; a screen
                // wholly to the left ends with width 0.
                screenWidth = Math.Max(0, screenWidth + screenLeft);
                screenLeft = 0;
            }
            if (screenTop < 0)
            {
                screenHeight = Math.Max(0, screenHeight + screenTop);
                screenTop = 0;
            }

            // For example, left 1200 with width 200 in a 1280-wide window shrinks to width 80.
            if ((screenWidth + screenLeft) >= windowWidth)
            {
                if (screenLeft > 0)
                {
                    screenWidth = windowWidth - screenLeft;
                }
                else
                {
                    screenWidth = windowWidth;
                    screenLeft = 0;
                }
            }

            if ((screenHeight + screenTop) >= windowHeight)
            {
                if (screenTop > 0)
                {
                    screenHeight = windowHeight - screenTop;
                }
                else
                {
                    screenHeight = windowHeight;
                    screenTop = 0;
                }
            }

            return new Rectangle(screenLeft, screenTop, screenWidth, screenHeight);
        }

		private Vector2 GetUV(Texture2D tex, float x, float y)
		{
			// Divides by the texture size: x 64 on a 256-wide texture gives U 0.25.
			return new Vector2(x / tex.Width, y / tex.Height);
		}
        /// <summary>
        /// Saves the contents of the currently buffered screen capture to the specified location as a PNG
        /// </summary>
        /// <param name="fileName">File name with full path to save to.</param>
        /// <returns></returns>
        protected bool SaveCapturedScreenShotAsPng(String fileName)
        {
            Boolean result = false;
            // Returns false before SetupEngine.
            if (!IsInitialized)
            {
                return result;
            }

            Android.Views.ViewGroup root = null;
            try
            {
                // Captures the activity's root view through its drawing cache rather than from the
                // graphics device.
                root = (Android.Views.ViewGroup)Game.Activity.Window.DecorView.RootView;
                root.DrawingCacheEnabled = true;
                root.DrawingCacheQuality = Android.Views.DrawingCacheQuality.High;
                // Measured with unspecified size limits and laid out at its current size before
                // the cache is built.
                root.Measure(Android.Views.View.MeasureSpec.MakeMeasureSpec(0, Android.Views.MeasureSpecMode.Unspecified), Android.Views.View.MeasureSpec.MakeMeasureSpec(0, Android.Views.MeasureSpecMode.Unspecified));
                root.Layout(0, 0, root.Width, root.Height);
                root.BuildDrawingCache(true);
                Android.Graphics.Bitmap bmp = Android.Graphics.Bitmap.CreateBitmap(root.GetDrawingCache(false));
                // The cache is released once the bitmap copy exists.
                root.DrawingCacheEnabled = false;
                Java.IO.File   bitmapFile     = new Java.IO.File(fileName);
                bitmapFile.CreateNewFile();
                // A path that cannot be written is logged and gives false.
                if (bitmapFile.CanWrite())
                {
                    Java.IO.FileOutputStream outputStream = new Java.IO.FileOutputStream(bitmapFile);
                    MemoryStream ms = new MemoryStream(bmp.ByteCount + 1024);
                    // The bitmap is compressed as PNG into memory first, then written to the file
                    // in one call.
                    bmp.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, ms);
                    ms.Flush();
                    ms.SetLength(ms.Position);
                    outputStream.Write(ms.ToArray());
                    outputStream.Flush();
                    outputStream.Close();
                    result = true;
                }
                else
                {
                    DebugLogger?.Error(String.Format("Can't write screen shot file: {0}", fileName));
                }
            }
            catch (Exception e)
            {
                // The drawing cache is turned off again even when the capture fails.
                if (root != null)
                {
                    root.DrawingCacheEnabled = false;
                }
                if (DebugLogger != null)
                {
                    DebugLogger.Error(String.Format("Could not save the screen shot to {0}, {1}", fileName, e));
                }
                result = false;
            }

            return result;
        }

        /// <summary>
        /// This handles saving the capture of the screen.
        /// </summary>
        /// <param name="o"></param>
        protected void SaveTextureThreadBody(Object o)
        {
            ScreencapInfo screenInfo = (ScreencapInfo)o;
            try
            {
                //Only save when we have a file name and a valid capture of the screen.
                if ((screenInfo.Filename.Length > 0) && (screenInfo.Tex != null))
                {
                    // OpenWrite creates the file or opens an existing one for writing.
                    System.IO.Stream stream = System.IO.File.OpenWrite(screenInfo.Filename);

                    screenInfo.Tex.SaveAsPng(stream, screenInfo.Tex.Width, screenInfo.Tex.Height);

                    stream.Flush();
                    stream.Close();

                    // The texture is disposed after saving, so the capture target from Draw is
                    // released here.
                    screenInfo.Tex.Dispose();
                    // This clears only the local copy of the struct; the caller clears its own.
                    screenInfo.Tex = null;
                    // Triggered only after a successful write.
                    _ScreenShotCapturedCheckEvent?.TriggerEvent();
                }
            }
            catch (Exception e)
            {
                // Failures go to the console, not to the debug logger.
                Console.WriteLine("Catching exception in GameEngine::SaveTexture() Filename was:{0}\nException Message: {1}\n", screenInfo.Filename, e.Message);
            }
        }

        public void ClearRestartStateInformation()
        {
            // Raises the handlers registered on OnClearRestartStateInfo.
            OnClearRestartStateInfo?.Invoke();
        }

        public void DrawStringObject(IMCPGameComponent panel, SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effect, float layerDepth, Effect shadereffect)
        {
            // Interface entry point: the panel must be a PanelScaler or the cast throws; the call
            // uses blending, ignores the world-view-projection and has no stencil state.
            DrawStringObject((PanelScaler)panel, spriteFont, text, position, color, rotation, origin, scale, effect, layerDepth, shadereffect, false, true, null);
        }

        public void DrawRectObject(IMCPGameComponent panel, Vector2 position, int width, int height, Color color, float rotation, Vector2 origin, Vector2 scale, float layerDepth, Effect shadereffect = null)
        {
            // Interface entry point with the same panel cast and the same defaults as the string
            // version.
            DrawRectObject((PanelScaler)panel, position, width, height, color, rotation, origin, scale, layerDepth, shadereffect, false, true, null);
        }

        public void DrawSpriteObject(IMCPGameComponent panel, Texture2D texture, Vector2 position, RectangleF? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effect, float layerDepth, Effect shadereffect)
        {
            // Interface entry point: straight alpha, blending on, default matrix, no stencil
            // state.
            DrawSpriteObject((PanelScaler)panel, texture, position, sourceRectangle, color, rotation, origin, scale, effect, layerDepth, shadereffect, false, false, true, null);
        }

        public void DrawSpriteObject(IMCPGameComponent panel, Texture2D texture, Vector2 position, Rectangle sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effect, float layerDepth, Effect shadereffect)
        {
            // Interface entry point for integer source rectangles; clipping stays on and no
            // graphics state is saved.
            DrawSpriteObject((PanelScaler)panel, texture, position, sourceRectangle, color, rotation, origin, scale, effect, layerDepth, shadereffect, false, false, true, null);
        }

        public void Draw3DObject(IMCPGameComponent panel, IMCPGameComponent component, Vector2 position, int width, int height, Color color, float rotation, Vector2 origin, Vector2 scale, float layerDepth, Effect lightingeffect, bool clearZBuffer = false)
        {
            // Interface entry point; both arguments are cast, so the component must be a
            // Model3DComponent.
            Draw3DObject((PanelScaler)panel, (Model3DComponent)component, position, width, height, color, rotation, origin, scale, layerDepth, lightingeffect, clearZBuffer, false, true, null);
        }
        #endregion

        #region public constants

        /// <summary>
        /// A value to determine which value should be used to replace the current default effects for a draw call.
        /// </summary>
        public enum ShaderEffect : int
        {
            /// <summary>
            /// Values count up from 0 in declaration order, so inserting a member renumbers every
            /// member after it.
            /// </summary>
            Basic = 0,
            NoFog,
            VertexColor,
            VertexColorNoFog,
            Textured,
            TexturedNoFog,
            TexturedVertexColors,
            TexturedVertexColorsNoFog,
            Lit,
            LitNoFog,
            LitVertexColors,
            LitVertexColorsNoFog,
            LitTextured,
            LitTexturedNoFog,
            LitTexturedVertexColors,
            LitTexturedVertexColorsNoFog,
            LitOneLight,
            LitOneLithtNoFog,
            LitVertexColorsOneLight,
            LitVertexColorsOneLightNoFog,
            LitOneLightTextured,
            LitOneLightTexturedNoFog,
            LitOneLightTexturedVertexColors,
            LitOneLightTexturedVertexColorsNoFog,
            PerPixelLit,
            PerPixelLitNoFog,
            PerPixelLitVertexColors,
            PerPixelLitVertexColorsNoFog,
            PerPixelLitTextured,
            PerPixelLitTexturedNoFog,
            PerPixelLitTexturedVertexColors,
            PerPixelLitTexturedVertexColorsNoFog,
            YUVTexturedVertexColors,
            HDYCTexturedVertexColors
        }

        /// <summary>
        /// Holds the render state of one level of the render stack: render target, scissor rectangle,
        /// world view projection and the list of objects to draw.
        /// </summary>
        public class DrawStackObject
        {
            /// <summary>
            /// All fields are readonly, so a level's target, scissor and matrix never change after
            /// construction; only the render list's contents do.
            /// </summary>
            protected readonly Rectangle                                        _ScissorRect;
            protected readonly SortedList<float, IDrawingObject>                _RenderList;
            protected readonly Matrix                                           _WorldViewProj;
            protected readonly RenderTarget2D                                   _RenderTarget;

            /// <summary>
            /// The options the level was created with are kept alongside the values they produced.
            /// </summary>
            protected readonly RenderTargetOptions                              _TargetOptions;
            protected readonly ScissorRectOptions                               _RectOptions;
            protected readonly WorldViewProjOptions                             _WorldViewProjOptions;

            public enum RenderTargetOptions : int
            {
                /// <summary>
                /// NoRenderTarget means the back buffer, Same inherits the parent level's value and
                /// New uses the value passed to PushRenderStack; the two enums below follow the
                /// same pattern.
                /// </summary>
                NoRenderTarget = 0,
                Same,
                New
            };
            public enum ScissorRectOptions : int
            {
                NoScissorRect = 0,
                Same,
                New
            };
            public enum WorldViewProjOptions : int
            {
                DefaultWorldViewProj = 0,
                Same,
                New
            };

            public DrawStackObject(RenderTargetOptions targetOptions, RenderTarget2D renderTarget, ScissorRectOptions scissorRectOptions, Rectangle scissorRect, WorldViewProjOptions worldViewProjOptions, Matrix worldViewProj)
            {
                // The list orders keys with DescendingComparer, and the Draw*Object methods key it
                // by layer depth.
                _RenderList             = new SortedList<float, IDrawingObject>(new DescendingComparer<float>());
                _TargetOptions          = targetOptions;
                _RenderTarget           = renderTarget;
                _RectOptions            = scissorRectOptions;
                _ScissorRect            = scissorRect;
                _WorldViewProjOptions   = worldViewProjOptions;
                _WorldViewProj          = worldViewProj;
            }           

            public RenderTarget2D               RenderTarget { get { return _RenderTarget; } }
            public Rectangle                    ScissorRect { get { return _ScissorRect; } }
            public SortedList<float, IDrawingObject>
                                                RenderList { get { return _RenderList; } }
            public Matrix                       WorldViewProj { get { return _WorldViewProj; } }
        }
        #endregion

        protected struct ScreencapInfo
        {
            /// <summary>
            /// Captured texture; the save routine disposes it.
            /// </summary>
            public Texture2D Tex;
            public string Filename;
        }

        /// <summary>
        /// This method adds a game screen to the collection
        /// </summary>
        /// <param name="gameScreen"></param>
        public void AddGameScreen(IMCPGameComponent gameScreen)
        {
            // Locks the collection like Input and Update; a screen already present is not added
            // again.
            lock (GameScreens)
            {
                if (!GameScreens.Contains<IMCPGameComponent>(gameScreen))
                {
                    // The cast throws unless the component is a GameScreen.
                    GameScreens.Add((GameScreen)gameScreen);
                    // Marks the collection as changed after the insert.
                    GameScreens.SetListHasChanged();
                }
            }
        }

        /// <summary>
        /// This method checks to see if a gamescreen is part of the screen collection.
        /// </summary>
        /// <param name="gameScreen"></param>
        /// <returns></returns>
        public bool ContainsGameScreen(IMCPGameComponent gameScreen)
        {
            lock (GameScreens)
            {
                // The cast throws unless the component is a GameScreen.
                if (GameScreens.Contains((GameScreen)gameScreen))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Use this method to remove a game screen from the collection
        /// </summary>
        /// <param name="gameScreen"></param>
        /// <returns></returns>
        public bool RemoveGameScreen(IMCPGameComponent gameScreen)
        {
            lock (GameScreens)
            {
                // Only a screen that was present and removed marks the collection as changed.
                if (GameScreens.Remove((GameScreen)gameScreen))
                {
                    GameScreens.SetListHasChanged();
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Use this method to obtain the screen coordinates of a local screencomponent.
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public Vector3[] LocalToScreenCoordinates(ScreenComponent component)
        {
            Vector3[] localScreenCoordinates = new Vector3[4];

            Matrix concatenatedPanelMatrix = Matrix.Identity;
            // The component's panel chain is followed by ScreenMatrix, so the results are window
            // pixels.
            if (component.Panel != null)
            {
                Matrix concatenatedMatrix = component.Panel.PanelMatrix;
                for (PanelScaler parentPanel = component.Panel.ParentScaler; parentPanel != null; parentPanel = parentPanel.ParentScaler)
                {
                    concatenatedMatrix *= parentPanel.PanelMatrix;
                }

                //The localtoscreenmatrix is left out because we're in screen coordinates at this point.
                concatenatedPanelMatrix = concatenatedMatrix * ScreenMatrix;
            }
            else
            {
                concatenatedPanelMatrix = ScreenMatrix;
            }

            // Same pivot transform as drawing: a net shift by minus origin when there is no scale
            // or rotation.
            Matrix translationMatrix = Matrix.CreateTranslation(-(component.Position.X + component.Origin.X), -(component.Position.Y + component.Origin.Y), 0);
            Matrix rotationMatrix = Matrix.CreateRotationZ(component.Rotation);
            Matrix scaleMatrix = Matrix.CreateScale(component.Scale.X, component.Scale.Y, 1.0f);
            Matrix translationMatrix2 = Matrix.CreateTranslation(component.Position.X, component.Position.Y, 0);
            Matrix completeMatrix = translationMatrix * scaleMatrix * rotationMatrix * translationMatrix2 * concatenatedPanelMatrix;

            //position is top left of the screen
            Vector3 transformedPosition = new Vector3(component.Position.X, component.Position.Y + component.Height, 0);
            // Index 0 is the component's position corner, then 1, 2 and 3 follow around the quad;
            // index 3 lies on the same X as index 0.
            localScreenCoordinates[3] = Vector3.Transform(transformedPosition, completeMatrix);

            transformedPosition = new Vector3(component.Position.X, component.Position.Y, 0);
            localScreenCoordinates[0] = Vector3.Transform(transformedPosition, completeMatrix);

            transformedPosition = new Vector3(component.Position.X + component.Width, component.Position.Y + component.Height, 0);
            localScreenCoordinates[2] = Vector3.Transform(transformedPosition, completeMatrix);

            transformedPosition = new Vector3(component.Position.X + component.Width, component.Position.Y, 0);
            localScreenCoordinates[1] = Vector3.Transform(transformedPosition, completeMatrix);

            return localScreenCoordinates;
        }

        /// <summary>
        /// Use this method to calculate the dimensions of a screencomponent transformed by all of its panels.
        /// </summary>
        /// <param name="component"></param>
        /// <returns>The component dimensions scaled by its panels.</returns>
        public static Vector2 ConcatScaleMatrixes(ScreenComponent component)
        {
            Matrix concatenatedPanelMatrix = Matrix.Identity;
            // Only the panel chain is used, not ScreenMatrix, so the result is in the UI's native
            // units.
            if (component.Panel != null)
            {
                Matrix concatenatedMatrix = component.Panel.PanelMatrix;
                for (PanelScaler parentPanel = component.Panel.ParentScaler; parentPanel != null; parentPanel = parentPanel.ParentScaler)
                {
                    concatenatedMatrix *= parentPanel.PanelMatrix;
                }
                concatenatedPanelMatrix = concatenatedMatrix;
            }

            // Uses the diagonal entries, which equal the combined scale only when no panel
            // rotates; panels scaling by 0.5 and then 2 leave a width of 100 at 100.
            return new Vector2(concatenatedPanelMatrix.M11 * component.Width, concatenatedPanelMatrix.M22 * component.Height);
        }

        #region public delegates
        /// <summary>
        /// Signature of the handlers raised by ClearRestartStateInformation.
        /// </summary>
        public delegate void ClearRestartStateInfoDelegate();
        #endregion        
    }
}
