using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using RENRORIX.Contracts;
using CommonShared;

namespace RENRORIX
{
    /// <summary>
    /// Marks a screen where a call takes any kind of screen; it adds no members.
    /// </summary>
    public interface IScreen
    {
    }

    /// <summary>
    /// A screen: a panel that owns a list of child components and runs their input, update and
    /// drawing. Top-level screens are registered with the engine through Add/Remove, nested ones
    /// (regions) sit in their parent's component list. The screen's own Panel is the screen itself
    /// until a subclass puts another panel in its place.
    /// </summary>
    public class GameScreen : PanelScaler, IGameScreen, IScreen
    {
        #region Fields

        public List<GameComponent> Components = new List<GameComponent>();

        protected bool _AlreadyDrawn = false;
        protected bool _BeginDrawCalled = false;
        protected bool _DoNotBlendEnabled = false;
        protected SortedList<float, IDrawingObject> _DoNotBlendObjects = null;
        protected Rectangle? _LastUsedClipRectangle = null;
        protected Rectangle? _ParentClippingRectangle = null;

        #endregion

        #region Properties

        /// <summary>
        /// While true, the screens behind this one get no input, update or draw unless they override
        /// the block.
        /// </summary>
        public bool BlocksInput { get; set; }
        public bool BlocksUpdate { get; set; }
        public bool BlocksDraw { get; set; }

        public bool OverrideInputBlocked { get; set; }
        public bool OverrideUpdateBlocked { get; set; }
        public bool OverrideDrawBlocked { get; set; }

        /// <summary>
        /// A screen with input disabled passes no input to its components.
        /// </summary>
        public bool InputDisabled { get; set; }

        /// <summary>
        /// Set by the engine on every update from the blocking flags of the screens in front.
        /// Nested screens are never set by the engine and keep the default.
        /// </summary>
        public bool IsInputAllowed { get; set; } = true;

        /// <summary>
        /// Clip the components to the screen's rectangle while drawing.
        /// </summary>
        public bool ClipToRegion { get; set; }

        /// <summary>
        /// Clip the early and late drawing (the panel background and border) as well.
        /// </summary>
        public bool UseClipRegionEarlyAndLate { get; set; }

        public bool AlreadyDrawn
        {
            get { return _AlreadyDrawn; }
        }

        public IMCPGameComponent Scaler
        {
            get { return Panel; }
        }

        IMCPGameEngine IGameScreen.Engine
        {
            get { return _Engine; }
        }

        #endregion

        #region Constructors

        public GameScreen(RENRORIXGameEngine engine, IMCPContentMgr contentManager, string name, PanelScaler parentscaler = null, int startingwidth = 0, int startingheight = 0)
            : base(engine, contentManager, parentscaler, name, startingwidth, startingheight)
        {
            _Panel = this;
            _Log = engine?.DebugLogger;
        }

        public GameScreen(IGameScreen parentScreen, IMCPContentMgr contentManager, string name, PanelScaler parentscaler = null, int startingwidth = 0, int startingheight = 0)
            : base(parentScreen, contentManager, parentscaler, name, startingwidth, startingheight)
        {
            _Panel = this;
        }

        #endregion

        #region Life cycle

        /// <summary>
        /// Registers the screen with the engine, which then runs its input, update and drawing.
        /// </summary>
        public virtual void Add()
        {
            _Engine?.AddGameScreen(this);
        }

        /// <summary>
        /// Takes the screen out of the engine. The screen keeps its parent and components, so it can
        /// be added again.
        /// </summary>
        public virtual void Remove()
        {
            _Engine?.RemoveGameScreen(this);
        }

        public virtual void Initialize()
        {
            _Initialized = true;
        }

        /// <summary>
        /// Puts a nested screen into its parent's component list; with initAbilities the screen is
        /// also initialized, so it takes input, updates and draws from then on.
        /// </summary>
        public void Initialize(GameScreen parent, bool initAbilities)
        {
            if (initAbilities)
            {
                Initialize();
            }
            AddComponent(parent);
        }

        /// <summary>
        /// Clears the drawing state so the screen starts the next frame afresh.
        /// </summary>
        public virtual void Reset()
        {
            ResetAlreadyFlags();
            _BeginDrawCalled = false;
        }

        /// <summary>
        /// Hides the screen and stops its input.
        /// </summary>
        public void Disable()
        {
            InputDisabled = true;
            Visible = false;
        }

        public bool Contains(GameComponent component)
        {
            return Components.Contains(component);
        }

        public override void Input()
        {
            if (InputDisabled || !IsInputAllowed)
            {
                return;
            }

            // As the engine does for screens, the frontmost visible component that blocks input keeps
            // it from the components at its depth or behind, unless they override the block.
            GameScreen blocking = Components.OfType<GameScreen>().Where(c => c.Visible && !c.IsDisposed && c.BlocksInput).OrderBy(c => c.Depth).FirstOrDefault();

            // A copy, since a component may add or remove components while it handles input.
            foreach (GameComponent component in Components.ToArray())
            {
                if (component.Visible && !component.IsDisposed && (blocking == null || component == blocking
                    || (component as ScreenComponent)?.Depth < blocking.Depth || (component as GameScreen)?.OverrideInputBlocked == true))
                {
                    component.Input();
                }
            }
            base.Input();
        }

        public override void Update(GameTime gameTime)
        {
            foreach (GameComponent component in Components.ToArray())
            {
                if (!component.IsDisposed)
                {
                    component.Update(gameTime);
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Passes a handled gesture on up the screen chain, so every screen above the component
        /// hears of it.
        /// </summary>
        public virtual void OnChildComponentProcessedAnyGesture(ScreenComponent triggeringComponent)
        {
            Parent?.OnChildComponentProcessedAnyGesture(triggeringComponent);
        }

        public override void Dispose()
        {
            _Engine?.RemoveGameScreen(this);
            base.Dispose();
            Components.Clear();
        }

        /// <summary>
        /// The screen size, in layout units, of a window of the given size at the engine's current
        /// scale and rotation.
        /// </summary>
        protected Point CalculateNewScreenSize(uint width, uint height)
        {
            if (_Engine.DisplayRotation == DisplayRotationAngles.ROTATE_90 || _Engine.DisplayRotation == DisplayRotationAngles.ROTATE_270)
            {
                // The window's height runs along the layout's width.
                return new Point((int)Math.Round(height / _Engine.ScaleHeight), (int)Math.Round(width / _Engine.ScaleWidth));
            }
            return new Point((int)Math.Round(width / _Engine.ScaleWidth), (int)Math.Round(height / _Engine.ScaleHeight));
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Name) ? base.ToString() : Name;
        }

        #endregion

        #region Drawing

        /// <summary>
        /// The visible components keyed by depth, back (highest depth) first. Equal depths are kept
        /// in the order the components were added.
        /// </summary>
        public virtual SortedList<float, IMCPGameComponent> GatherComponentsToDraw(ComponentType RenderType = ComponentType.All)
        {
            SortedList<float, IMCPGameComponent> drawing = new SortedList<float, IMCPGameComponent>(new DescendingComparer<float>());
            foreach (GameComponent component in Components.ToArray())
            {
                if (component.Visible && !component.IsDisposed)
                {
                    ScreenComponent screenComponent = component as ScreenComponent;
                    drawing.Add(screenComponent != null ? screenComponent.Depth : 0f, component);
                }
            }
            return drawing;
        }

        /// <summary>
        /// Draws the panel's background and border ahead of the components.
        /// </summary>
        public virtual void EarlyDraw(SortedList<float, IMCPGameComponent> drawing)
        {
            BeginDraw(UseClipRegionEarlyAndLate);
            Panel?.Draw();
            EndDraw(out SortedList<float, IDrawingObject> doNotBlendList);
            JoinDoNotBlendObjects(ref _DoNotBlendObjects, doNotBlendList);
        }

        /// <summary>
        /// Runs after the components and the do-not-blend objects are drawn; subclasses add their own
        /// drawing here.
        /// </summary>
        public virtual void LateDraw(SortedList<float, IMCPGameComponent> drawing)
        {
        }

        /// <summary>
        /// Draws the components in depth order. A nested screen gets the clip rectangle of this one
        /// as its parent bound and draws itself between a pop and a push of this screen's level.
        /// </summary>
        public virtual void Draw(out SortedList<float, IDrawingObject> doNotBlendList, ComponentType RenderType = ComponentType.All)
        {
            doNotBlendList = null;
            if (_AlreadyDrawn || !Visible)
            {
                return;
            }
            _AlreadyDrawn = true;
            _DoNotBlendEnabled = false;
            _DoNotBlendObjects = null;

            var drawing = GatherComponentsToDraw(RenderType);
            EarlyDraw(drawing);

            SortedList<float, IDrawingObject> childDoNotBlendList;
            BeginDraw(true);
            foreach (KeyValuePair<float, IMCPGameComponent> entry in drawing)
            {
                GameScreen childScreen = entry.Value as GameScreen;
                if (childScreen != null)
                {
                    EndDraw(out childDoNotBlendList);
                    JoinDoNotBlendObjects(ref _DoNotBlendObjects, childDoNotBlendList);
                    BeginDraw(true);
                    childScreen.SetParentClippingRectangleSize(_LastUsedClipRectangle);
                    childScreen.Draw(out childDoNotBlendList, RenderType);
                    JoinDoNotBlendObjects(ref _DoNotBlendObjects, childDoNotBlendList);
                    EndDraw();
                    BeginDraw(true);
                }
                else
                {
                    entry.Value.Draw();
                }
            }
            EndDraw(out childDoNotBlendList);
            JoinDoNotBlendObjects(ref _DoNotBlendObjects, childDoNotBlendList);

            BeginDrawSimple();
            LateDraw(drawing);
            EndDraw(out childDoNotBlendList);
            JoinDoNotBlendObjects(ref _DoNotBlendObjects, childDoNotBlendList);

            JoinDoNotBlendObjects(ref doNotBlendList, _DoNotBlendObjects);
        }

        /// <summary>
        /// Opens a render stack level for this screen. With clipping on, the level's scissor is the
        /// screen's rectangle on the display, kept inside the parent's clip; otherwise the level keeps
        /// the current scissor. Calls while a level is open do nothing.
        /// </summary>
        protected virtual void BeginDraw(bool useClipRegion = true)
        {
            if (_BeginDrawCalled)
            {
                return;
            }

            Rectangle? clip = null;
            if (useClipRegion && ClipToRegion && !_Engine.RenderingToRenderTarget())
            {
                clip = GetRenderTargetInParentBounds(_Engine.GetGamescreenScissorRect(this, false, null, BorderThickness));
            }
            SetLastUsedClipRectangle(clip);
            PushLevel(clip);
        }

        /// <summary>
        /// Opens a level with the clip rectangle worked out by the last BeginDraw, without working it
        /// out again.
        /// </summary>
        protected void BeginDrawSimple()
        {
            if (_BeginDrawCalled)
            {
                return;
            }
            PushLevel(ClipToRegion ? _LastUsedClipRectangle : null);
        }

        private void PushLevel(Rectangle? clip)
        {
            _Engine.PushRenderStack(RENRORIXGameEngine.DrawStackObject.RenderTargetOptions.Same,
                null,
                clip != null ? RENRORIXGameEngine.DrawStackObject.ScissorRectOptions.New : RENRORIXGameEngine.DrawStackObject.ScissorRectOptions.Same,
                clip,
                RENRORIXGameEngine.DrawStackObject.WorldViewProjOptions.Same);
            _BeginDrawCalled = true;
        }

        /// <summary>
        /// Draws what was added since BeginDraw and closes the level. The do-not-blend objects of the
        /// level are dropped.
        /// </summary>
        protected void EndDraw()
        {
            EndDraw(out SortedList<float, IDrawingObject> doNotBlendList);
        }

        /// <summary>
        /// Draws what was added since BeginDraw and closes the level, handing back the objects drawn
        /// without blending.
        /// </summary>
        protected void EndDraw(out SortedList<float, IDrawingObject> doNotBlendList)
        {
            doNotBlendList = null;
            if (!_BeginDrawCalled)
            {
                return;
            }
            _BeginDrawCalled = false;

            _Engine.DrawRenderList(out bool doNotBlendEnabled, out doNotBlendList);
            _DoNotBlendEnabled |= doNotBlendEnabled;
            _Engine.PopRenderStack();
        }

        /// <summary>
        /// Draws the collected do-not-blend objects again, now that the blended ones are down.
        /// </summary>
        protected void DrawDoNotBlendObjects()
        {
            if (_DoNotBlendObjects != null && _DoNotBlendObjects.Count > 0)
            {
                _Engine.DrawDoNotBlendList(_DoNotBlendObjects);
            }
        }

        /// <summary>
        /// Moves the objects of one list into another; the target list is created when needed.
        /// </summary>
        protected static void JoinDoNotBlendObjects(ref SortedList<float, IDrawingObject> into, SortedList<float, IDrawingObject> from)
        {
            if (from == null || from.Count == 0)
            {
                return;
            }
            if (into == null)
            {
                into = new SortedList<float, IDrawingObject>(new DescendingComparer<float>());
            }
            foreach (KeyValuePair<float, IDrawingObject> entry in from)
            {
                into.Add(entry.Key, entry.Value);
            }
        }

        /// <summary>
        /// Screens nested in this one are drawn through it, so their flags are cleared with its own.
        /// </summary>
        public void ResetAlreadyFlags()
        {
            _AlreadyDrawn = false;
            foreach (GameComponent component in Components.ToArray())
            {
                (component as GameScreen)?.ResetAlreadyFlags();
            }
        }

        public void SetLastUsedClipRectangle(Rectangle? clipRectangle)
        {
            _LastUsedClipRectangle = clipRectangle;
        }

        public void SetParentClippingRectangleSize(Rectangle? parentClipRectangle)
        {
            _ParentClippingRectangle = parentClipRectangle;
        }

        /// <summary>
        /// The given rectangle cut down to the parent's clip rectangle. Without a parent clip the
        /// rectangle is returned as it is.
        /// </summary>
        public Rectangle? GetRenderTargetInParentBounds(Rectangle? rectangle)
        {
            if (rectangle == null || _ParentClippingRectangle == null)
            {
                return rectangle;
            }
            return Rectangle.Intersect(rectangle.Value, _ParentClippingRectangle.Value);
        }

        #endregion
    }
}
