/*
 * Draws a region and its children, with optional scissor clipping, rounded corners and
 * post-processing effects rendered through an offscreen render target. Draw gathers the children
 * and runs EarlyDraw. If a render target exists, Draw pushes it, then stamps a stencil mask for
 * rounded corners. It then draws the children inside BeginDraw/EndDraw passes, giving each nested
 * GameScreen child its own clip rectangle. DrawEffectsRenderTargets then pops the target, restores
 * the panel scaler that BeginDraw swapped out, and composites the captured texture back using the
 * effect helper's shader. Do-not-blend objects reported by children are merged and handed to the
 * caller through Draw's out list.
 */
using RENRORIX;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RENRORIX.Contracts;
using Common.Engine;

namespace Common.Component
{
    //NOTE: if there are transparency issues drawing components on top of other components (especially when effects are involved),
    // then the components probably don't have the same depths.

    public class RegionComponent : GameScreen
    {
        /// <summary>
        /// Created lazily by PrepareEffectsRenderTargets or TakeScreenCapture. Whether it is null
        /// decides if Draw redirects into an offscreen target and if DrawEffectsRenderTargets runs;
        /// only index 0 is read.
        /// </summary>
        protected RenderTarget2D[] _EffectRenderTargets; //When I was creating this only 1 render target was implemented, so this array will only have one element.
        protected bool _RenderTargetErrorRecorded = false; // I had problems getting it working on Android and so this is here to ONLY log the first error.
        /// <summary>
        /// Set when BeginDraw swaps in a temporary scaler; DrawEffectsRenderTargets puts this one
        /// back, disposes the temporary one and clears this field.
        /// </summary>
        protected PanelScaler _OriginalParentScaler; //If applying any sort of effects to our component tree, I need to have a reference to the original parent scaler.
        /// <summary>
        /// Cleared at the start of every Draw, so the scaler swap in BeginDraw happens at most once
        /// per draw pass.
        /// </summary>
        protected bool _PanelScalerTreePruned; //Used when applying something like blur and we need to temorarily prune our panelscaler tree.
        /// <summary>
        /// Set by TakeScreenCapture and cleared at the end of every Draw.
        /// </summary>
        protected bool _TakeScreenCapture = false;
        /// <summary>
        /// DrawEffectsRenderTargets returns immediately when this is false, so it never pops a
        /// render target that Draw did not push.
        /// </summary>
        protected bool _RenderTargetPushed = false; //used to keep track if we pushed the render target for this component.

        public string FriendlyName { get; set; }

        public delegate void ComponentUpdate();
        /// <summary>
        /// Invoked at the start of every Update, before the base update runs.
        /// </summary>
        public ComponentUpdate UpdateHandler;

        /// <summary>
        /// Non-null only while some corner radius is nonzero. It writes reference value 1 to every
        /// pixel the mask shapes cover, with depth testing off.
        /// </summary>
        DepthStencilState _RegionStencil;

        /// <summary>
        /// Builds the state once; later calls keep the existing instance.
        /// </summary>
        protected void CreateRegionStencil()
        {
            if (_RegionStencil == null)
            {
                //Create a stencil that will accept any pixel for the first pass:
                _RegionStencil = new DepthStencilState()
                {
                    StencilEnable = true,
                    StencilFunction = CompareFunction.Always,
                    StencilPass = StencilOperation.Replace,
                    ReferenceStencil = 1,
                    DepthBufferEnable = false
                };
            }
        }

        protected override void UpdateRoundedRectangleStatus()
        {
            // Any nonzero radius counts, so radii 0, 0, 0 and 8 make the region rounded and create
            // the stencil state.
            if (_CornerRadiusTopLeft != 0.0f ||
                _CornerRadiusTopRight != 0.0f ||
                _CornerRadiusBottomLeft != 0.0f ||
                _CornerRadiusBottomRight != 0.0f)
            {
                _IsRoundedRectangle = true;
                CreateRegionStencil();
            }
            else
            {
                _IsRoundedRectangle = false;
                // The stencil state is rebuilt by CreateRegionStencil the next time a radius
                // becomes nonzero.
                _RegionStencil = null;
            }
        }

        public RegionComponent(IGameScreen parentScreen,
                                IMCPContentMgr contentManager,
                                string name,
                                PanelScaler parentscaler = null,
                                int startingwidth = 0,
                                int startingheight = 0)
            : base(parentScreen, contentManager, name, parentscaler, startingwidth, startingheight)
        {
            // Both constructors set the same defaults: clip to the region, no early/late clip, not
            // yet initialized. ResetContent runs only after these flags are set.
            _Done = false;

            //default value
            ClipToRegion = true;
            UseClipRegionEarlyAndLate = false;
            _Initialized = false;
            ResetContent();
        }

        public RegionComponent(RENRORIXGameEngine engine,
                                IMCPContentMgr contentManager,
                                string name,
                                PanelScaler parentscaler = null,
                                int startingwidth = 0,
                                int startingheight = 0)
            : base(engine, contentManager, name, parentscaler, startingwidth, startingheight)
        {
            // Same defaults as the other constructor.
            _Done = false;

            //default value
            ClipToRegion = true;
            UseClipRegionEarlyAndLate = false;
            _Initialized = false;
            ResetContent();
        }

        public override void SetEffectData(string name, IDictionary<string, string> effectDictionary)
        {
            // Only the helper's data changes here. A render target is created only if
            // _EffectRenderTargets is still null at the next BeginDraw, so switching effects after
            // a target exists reuses that target.
            _ZalvaTroEffectHelper.SetEffectData(name, effectDictionary);
        }

        protected override void BeginDraw(bool useClipRegion = true)
        {
            // Repeated calls push nothing until the flag is cleared. The flag is also set when the
            // push threw, so a failed pass is not retried within the same pass.
            if (_BeginDrawCalled)
            {
                return;
            }

            //Install render targets
            try
            {
                // Targets are needed for any effect and for rounded corners. A zero-sized
                // component skips creation and tries again on the next BeginDraw.
                if (_ZalvaTroEffectHelper.EffectID != ZalvaTroEffectHelper.EffectIds.NotSet || IsRoundedRectangle)
                {
                    if (_EffectRenderTargets == null)
                    {
                        if (Width > 0 && Height > 0)
                        {
                            PrepareEffectsRenderTargets();
                        }
                    }
                }

                // With useClipRegion false, the parent's scissor is kept unchanged.
                if (useClipRegion)
                {
                    // Cleared first so children get a null parent clip unless a new scissor is
                    // pushed below.
                    SetLastUsedClipRectangle(null);
                    // Drawing to the screen clips to the component's scissor rectangle; drawing
                    // into a render target takes the branches below instead.
                    if (!Engine.RenderingToRenderTarget())
                    {
                        //Clip region and improve performance
                        var scissorRect = _Engine.GetGamescreenScissorRect(this, false, null, BorderThickness); //This gets a smaller or same rect as the clipping rect
                        if (scissorRect != null)
                        {
                            scissorRect = GetRenderTargetInParentBounds(scissorRect);

                            _Engine.PushRenderStack(RENRORIXGameEngine.DrawStackObject.RenderTargetOptions.Same,
                                null,
                                RENRORIXGameEngine.DrawStackObject.ScissorRectOptions.New,
                                scissorRect,
                                RENRORIXGameEngine.DrawStackObject.WorldViewProjOptions.Same);

                            // Remembered so Draw can give each nested GameScreen child this
                            // rectangle as its parent clipping size.
                            SetLastUsedClipRectangle(scissorRect);
                        }
                        else
                        {
                            // Without a scissor rectangle, ClipToRegion false removes scissoring
                            // entirely, while true keeps the parent's scissor.
                            if (!ClipToRegion)
                            {
                                _Engine.PushRenderStack(RENRORIXGameEngine.DrawStackObject.RenderTargetOptions.Same,
                                    null,
                                    RENRORIXGameEngine.DrawStackObject.ScissorRectOptions.NoScissorRect,
                                    null,
                                    RENRORIXGameEngine.DrawStackObject.WorldViewProjOptions.Same);
                            }
                            else
                            {
                                _Engine.PushRenderStack(RENRORIXGameEngine.DrawStackObject.RenderTargetOptions.Same,
                                    null,
                                    RENRORIXGameEngine.DrawStackObject.ScissorRectOptions.Same,
                                    null,
                                    RENRORIXGameEngine.DrawStackObject.WorldViewProjOptions.Same);
                            }
                        }
                    }
                    else if (_EffectRenderTargets != null && !_PanelScalerTreePruned) //I use _PanelScalerTreePruned here just to make it clear that it is only used for the effects versions of this.
                    {
                        //We need to 'prune' the Panel tree.
                        _OriginalParentScaler = Panel.ParentScaler;
                        PanelScaler tempScaler = new PanelScaler(_Engine, _ContentManager, null, "Render Target Scaler", Width, Height);
                        tempScaler.Position = -Panel.Position;
                        tempScaler.Origin = -Panel.Origin;
                        Panel.ParentScaler = tempScaler;
                        // The panel is reparented under a scaler offset by the negated panel
                        // position and origin; a panel at (200,150) gets a scaler at (-200,-150).
                        // The pass is then scissored to the whole Width×Height target.
                        _PanelScalerTreePruned = true;

                        _Engine.PushRenderStack(RENRORIXGameEngine.DrawStackObject.RenderTargetOptions.Same,
                            null,
                            RENRORIXGameEngine.DrawStackObject.ScissorRectOptions.New,
                            new Rectangle(0, 0, Width, Height),
                            RENRORIXGameEngine.DrawStackObject.WorldViewProjOptions.Same);
                    }
                    else
                    {
                        // Rendering into a target that this region does not own, or a second pass
                        // after the swap: no scissor at all.
                        _Engine.PushRenderStack(RENRORIXGameEngine.DrawStackObject.RenderTargetOptions.Same,
                            null,
                            RENRORIXGameEngine.DrawStackObject.ScissorRectOptions.NoScissorRect,
                            null,
                            RENRORIXGameEngine.DrawStackObject.WorldViewProjOptions.Same);
                    }
                }
                else
                {
                    _Engine.PushRenderStack(RENRORIXGameEngine.DrawStackObject.RenderTargetOptions.Same,
                        null,
                        RENRORIXGameEngine.DrawStackObject.ScissorRectOptions.Same,
                        null,
                        RENRORIXGameEngine.DrawStackObject.WorldViewProjOptions.Same);
                }
            }
            catch (Exception exc)
            {
                // Only the first failure is logged, and _BeginDrawCalled is still set below, so
                // drawing continues without this push.
                if (_RenderTargetErrorRecorded == false)
                {
                    _Log.Error("Unknown error trying to set RenderTarget", exc);
                    _RenderTargetErrorRecorded = true;
                }
            }

            _BeginDrawCalled = true;
        }

        public override void EarlyDraw(SortedList<float, IMCPGameComponent> drawing)
        {
            // Do-not-blend state is reset on every pass, before any child's EarlyDraw can enable
            // it.
            _DoNotBlendEnabled = false;
            _DoNotBlendObjects = null;
            switch (_ZalvaTroEffectHelper.EffectID)
            {
                case ZalvaTroEffectHelper.EffectIds.Blur:
                    base.EarlyDraw(drawing);
                    break;

                case ZalvaTroEffectHelper.EffectIds.DropShadow:
                    // DropShadow with a render target skips the base EarlyDraw entirely; only a
                    // missing target makes it behave like the default case.
                    if (_EffectRenderTargets == null)
                    {
                        // Most likely an error occurred during the creation of the render targets, and we haven't been notified yet.
                        base.EarlyDraw(drawing);    //Act normal
                    }
                    break;

                default:
                    base.EarlyDraw(drawing);
                    break;
            }
        }

        public override void Draw(out SortedList<float, IDrawingObject> doNotBlendList, ComponentType RenderType = ComponentType.RegionComponent)
        {
            // Assigned before the early return, so a repeated call hands back null.
            doNotBlendList = null;
            _DoNotBlendObjects = null;

            // Once set, later calls draw nothing until _AlreadyDrawn is cleared again.
            if (_AlreadyDrawn)
            {
                return;
            }
            _AlreadyDrawn = true;
            // Lets BeginDraw perform the scaler swap again for this pass.
            _PanelScalerTreePruned = false;

            //When Draw was being called once per frame, then we could GatherDrawAndLateDrawing in didUpdate() and store that to be used in both Draw and LateDraw.
            //  However, now that there are multiple cameras, this is called more often than once per frame, so this would have to be called here every time.
            var drawing = GatherComponentsToDraw(RenderType);

            //Let everyone in drawing do whatever they might want to do just before drawing
            //NOTE: this is the proper place to Enable/Disable DrawWithNoBlending
            EarlyDraw(drawing);

            //Push Render Target
            if (_EffectRenderTargets != null && _EffectRenderTargets[0] != null)
            {
                _RenderTargetPushed = true;
                // All following drawing goes into the offscreen target, using the helper's own
                // world-view-projection and no scissor.
                _Engine.PushRenderStack(RENRORIXGameEngine.DrawStackObject.RenderTargetOptions.New,
                                            _EffectRenderTargets[0],
                                            RENRORIXGameEngine.DrawStackObject.ScissorRectOptions.NoScissorRect,
                                            null,
                                            RENRORIXGameEngine.DrawStackObject.WorldViewProjOptions.New,
                                            _ZalvaTroEffectHelper.RenderTargetWorldViewProj);
                // The stencil clear value is the background: 0 for rounded regions, so only pixels
                // stamped by the mask carry 1; otherwise 1, so the whole target already matches
                // the mask value.
                if (IsRoundedRectangle)
                {
                    _Engine.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer | ClearOptions.Stencil, Color.Transparent, 1, 0);
                }
                else
                {
                    _Engine.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer | ClearOptions.Stencil, Color.Transparent, 1, 1);
                }
            }
            else
            {
                _RenderTargetPushed = false;
            }

            //Roundness
            if (IsRoundedRectangle)
            {
                // The mask gets its own pass. The clear that follows wipes color and depth but
                // keeps the stencil, so the white mask shapes vanish while the mask itself stays
                // for the content pass.
                BeginDraw(true);
                DrawRoundedRegionStencil();
                EndDraw();
                _Engine.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Transparent, 1, 1);
            }

            BeginDraw(true);

            // For DropShadow the panel itself goes into the texture, so DrawEffectsRenderTargets
            // draws it both as the offset shadow and as the content.
            if(_EffectRenderTargets != null && _ZalvaTroEffectHelper != null && _ZalvaTroEffectHelper.EffectID == ZalvaTroEffectHelper.EffectIds.DropShadow)
            {
                Panel.Draw();
            }

            SortedList<float, IDrawingObject> childDoNotBlendList;
            foreach (KeyValuePair<float, IMCPGameComponent> entry in drawing)
            {
                // A nested GameScreen ends the current pass, popping this clip, and its
                // do-not-blend objects are collected. A fresh pass supplies the clip rectangle the
                // child receives. After the child draws, the pass is ended and restarted so the
                // next sibling starts clean; plain components draw in the current pass.
                if ((entry.Value as GameScreen) != null)
                {
                    //These new components are like nested regions, so let them know that they will get clipped by
                    //  this object (if this object has clipping tured on)
                    EndDraw(out childDoNotBlendList);    //End and BeginDraw allow us to pop the clipping rect off the stack
                    JoinDoNotBlendObjects(ref _DoNotBlendObjects, childDoNotBlendList);
                    BeginDraw(true);
                    ((GameScreen)entry.Value).SetParentClippingRectangleSize(_LastUsedClipRectangle);
                    ((GameScreen)entry.Value).Draw(out childDoNotBlendList, RenderType);
                    JoinDoNotBlendObjects(ref _DoNotBlendObjects, childDoNotBlendList);
                    EndDraw();
                    BeginDraw(true);
                }
                else
                {
                    entry.Value.Draw();
                }
            }
            // Closes the last content pass; the offscreen target, if pushed, is still active here.
            EndDraw(out childDoNotBlendList);
            JoinDoNotBlendObjects(ref _DoNotBlendObjects, childDoNotBlendList);

            if(_EffectRenderTargets != null)
            {
                // Pops the offscreen target and draws its texture to the outer target.
                DrawEffectsRenderTargets(drawing);
            }

            // LateDraw runs after the composite, so late drawing lands on top and is not processed
            // by the effect.
            BeginDrawSimple();

            //Additional drawing after doNotBlendObjects are drawn is added here
            LateDraw(drawing); //Let everyone in drawing do whatever cleanup they might need to
            EndDraw(out childDoNotBlendList);

            JoinDoNotBlendObjects(ref _DoNotBlendObjects, childDoNotBlendList);
            // Everything collected from this region and its children is merged into the caller's
            // list.
            JoinDoNotBlendObjects(ref doNotBlendList, _DoNotBlendObjects);

            _TakeScreenCapture = false;
        }

        /// <summary>
        /// Stamps the rounded mask one quadrant at a time: an optional corner ellipse plus two
        /// rectangles filling the rest of that quadrant. Quadrants split _StartingWidth and
        /// _StartingHeight at integer halves, so an odd size gives the extra pixel to the right or
        /// bottom half. For 100×60 with top-left radius 10 the rectangles are 40×30 at (10,0) and
        /// 10×20 at (0,10).
        /// </summary>
        protected virtual void DrawRoundedRegionStencil()
        {
            //Just draw a quarter circle in each corner
            Color color = Color.White;
            var topLeft = Vector2.Zero;
            // Each corner ellipse starts one pixel up and left and is radius+2 wide, so it spans
            // one pixel beyond its radius-sized box on every side.
            var topLeftOffset = topLeft + new Vector2(-1.0f, -1.0f);
            var topRight = new Vector2(Width, topLeft.Y);
            topRight -= new Vector2(CornerRadiusTopRight, 0);
            var topRightOffset = topRight + new Vector2(-1.0f, -1.0f);
            var bottomLeft = new Vector2(topLeft.X, Height);
            bottomLeft -= new Vector2(0, CornerRadiusBottomLeft);
            var bottomLeftOffset = bottomLeft + new Vector2(-1.0f, -1.0f);
            // Resolves to (Width - r, Height - r), the top-left of the bottom-right corner box.
            var bottomRight = new Vector2(Width - topLeft.X, Height - topLeft.Y) - new Vector2(CornerRadiusBottomRight, CornerRadiusBottomRight);
            var bottomRightOffset = bottomRight + new Vector2(-1.0f, -1.0f);

            if (CornerRadiusTopLeft > 0)
            {
                _Engine.DrawEllipseObject(this, topLeftOffset, (int)CornerRadiusTopLeft + 2, (int)CornerRadiusTopLeft + 2, color, 0.0f, 0.0f, Vector2.Zero, Vector2.One / Zoom_Scale, Depth + 0.00001f, null, true, false, true, _RegionStencil, 3);
            }
            _Engine.DrawRectObject(this, new Vector2(topLeft.X + CornerRadiusTopLeft, topLeft.Y), (_StartingWidth / 2) - (int)CornerRadiusTopLeft, (_StartingHeight / 2), color, 0.0f, Vector2.Zero, Vector2.One / Zoom_Scale, Depth + 0.00001f, null, false, true, _RegionStencil);
            _Engine.DrawRectObject(this, new Vector2(topLeft.X, topLeft.Y + CornerRadiusTopLeft), (int)CornerRadiusTopLeft, (_StartingHeight / 2) - (int)CornerRadiusTopLeft, color, 0.0f, Vector2.Zero, Vector2.One / Zoom_Scale, Depth + 0.00001f, null, false, true, _RegionStencil);

            if (CornerRadiusTopRight > 0)
            {
                _Engine.DrawEllipseObject(this, topRightOffset, (int)CornerRadiusTopRight + 2, (int)CornerRadiusTopRight + 2, color, 0.0f, 0.0f, Vector2.Zero, Vector2.One / Zoom_Scale, Depth + 0.00001f, null, true, false, true, _RegionStencil, 2);
            }
            // With _StartingWidth 101 the right half starts at x=50 and is 51 minus the radius
            // wide.
            _Engine.DrawRectObject(this, new Vector2(_StartingWidth / 2, topRight.Y), _StartingWidth - (_StartingWidth / 2) - (int)CornerRadiusTopRight, (_StartingHeight / 2), color, 0.0f, Vector2.Zero, Vector2.One / Zoom_Scale, Depth + 0.00001f, null, false, true, _RegionStencil);
            _Engine.DrawRectObject(this, new Vector2(_StartingWidth - CornerRadiusTopRight, topRight.Y + CornerRadiusTopRight), (int)CornerRadiusTopRight, (_StartingHeight / 2) - (int)CornerRadiusTopRight, color, 0.0f, Vector2.Zero, Vector2.One / Zoom_Scale, Depth + 0.00001f, null, false, true, _RegionStencil);

            if (CornerRadiusBottomLeft > 0)
            {
                _Engine.DrawEllipseObject(this, bottomLeftOffset, (int)CornerRadiusBottomLeft + 2, (int)CornerRadiusBottomLeft + 2, color, 0.0f, 0.0f, Vector2.Zero, Vector2.One / Zoom_Scale, Depth + 0.00001f, null, true, false, true, _RegionStencil, 4);
            }
            _Engine.DrawRectObject(this, new Vector2(bottomLeft.X + CornerRadiusBottomLeft, _StartingHeight / 2), _StartingWidth / 2 - (int)CornerRadiusBottomLeft, _StartingHeight - (_StartingHeight / 2), color, 0.0f, Vector2.Zero, Vector2.One / Zoom_Scale, Depth + 0.00001f, null, false, true, _RegionStencil);
            _Engine.DrawRectObject(this, new Vector2(bottomLeft.X, _StartingHeight / 2), (int)CornerRadiusBottomLeft, _StartingHeight - (_StartingHeight / 2) - (int)CornerRadiusBottomLeft, color, 0.0f, Vector2.Zero, Vector2.One / Zoom_Scale, Depth + 0.00001f, null, false, true, _RegionStencil);

            if (CornerRadiusBottomRight > 0)
            {
                _Engine.DrawEllipseObject(this, bottomRightOffset, (int)CornerRadiusBottomRight + 2, (int)CornerRadiusBottomRight + 2, color, 0.0f, 0.0f, Vector2.Zero, Vector2.One / Zoom_Scale, Depth + 0.00001f, null, true, false, true, _RegionStencil, 1);
            }
            _Engine.DrawRectObject(this, new Vector2(_StartingWidth / 2, _StartingHeight / 2), _StartingWidth - (_StartingWidth / 2) - (int)CornerRadiusBottomRight, _StartingHeight - (_StartingHeight / 2), color, 0.0f, Vector2.Zero, Vector2.One / Zoom_Scale, Depth + 0.00001f, null, false, true, _RegionStencil);
            _Engine.DrawRectObject(this, new Vector2(_StartingWidth - CornerRadiusBottomRight, _StartingHeight / 2), (int)CornerRadiusBottomRight, _StartingHeight - (_StartingHeight / 2) - (int)CornerRadiusBottomRight, color, 0.0f, Vector2.Zero, Vector2.One / Zoom_Scale, Depth + 0.00001f, null, false, true, _RegionStencil);
        }

        public override void Dispose()
        {
            // Clearing the handler drops references held by the delegate before teardown
            // continues.
            UpdateHandler = null;

            if (_EffectRenderTargets != null)
            {
                try
                {
                    foreach (RenderTarget2D renderTarget in _EffectRenderTargets)
                    {
                        renderTarget.Dispose();
                    }
                    // Only reached when every target disposed without throwing; after an exception
                    // the error is logged and the array stays set.
                    _EffectRenderTargets = null;
                }
                catch (Exception exc)
                {
                    _Log.Error("Error trying to dispose of region effects render target.", exc);
                }
            }
            
            base.Dispose();
        }
        /// <summary>
        /// The size is the full Width×Height unless a scissor rectangle exists. In that case the
        /// scissor's width and height are used, while the origin stays (0,0).
        /// </summary>
        protected Rectangle GetPixelRectSize()
        {
            Rectangle result = new Rectangle(0, 0, Width, Height);
            var scissorRect = _Engine.GetGamescreenScissorRect(this, false);
            if (scissorRect != null)
            {
                result.Width = scissorRect.Value.Width;
                result.Height = scissorRect.Value.Height;
            }

            return result;
        }

        /// <summary>
        /// Rounded regions need a Depth24Stencil8 target to hold the mask; other regions need no
        /// depth buffer. Both use 4 multisamples and PreserveContents, so contents survive
        /// switching to another target.
        /// </summary>
        protected RenderTarget2D CreateCorrectFormatRenderTarget()
        {
            if (IsRoundedRectangle)
            {
                return new RenderTarget2D(_Engine.GraphicsDevice, Width, Height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 4, RenderTargetUsage.PreserveContents);
            }
            return new RenderTarget2D(_Engine.GraphicsDevice, Width, Height, false, SurfaceFormat.Color, DepthFormat.None, 4, RenderTargetUsage.PreserveContents);
        }

        protected virtual void PrepareEffectsRenderTargets()
        {
            // Blur and DropShadow each get one target, and the helper is told its texture size.
            switch(_ZalvaTroEffectHelper.EffectID)
            {
                case ZalvaTroEffectHelper.EffectIds.Blur:
                    _EffectRenderTargets = new RenderTarget2D[1];
                    _EffectRenderTargets[0] = CreateCorrectFormatRenderTarget();
                    _ZalvaTroEffectHelper.TextureWidth = Width;
                    _ZalvaTroEffectHelper.TextureHeight = Height;
                    break;

                case ZalvaTroEffectHelper.EffectIds.DropShadow:
                    _EffectRenderTargets = new RenderTarget2D[1];
                    _EffectRenderTargets[0] = CreateCorrectFormatRenderTarget();
                    _ZalvaTroEffectHelper.TextureWidth = Width;
                    _ZalvaTroEffectHelper.TextureHeight = Height;
                    break;

                default:
                    //Might be some other RENDERED effect in the future
                    break;
            }
            // Covers rounded regions with no effect and any effect id not handled above.
            if(IsRoundedRectangle && _EffectRenderTargets == null)
            {
                //Must have a render target to draw rounded rectangle, geez
                _EffectRenderTargets = new RenderTarget2D[1];
                _EffectRenderTargets[0] = CreateCorrectFormatRenderTarget();
                _ZalvaTroEffectHelper.TextureWidth = Width;
                _ZalvaTroEffectHelper.TextureHeight = Height;
            }
            // Runs on every call, including when no target was created.
            _ZalvaTroEffectHelper.RefreshEffectData();
        }

        ///<summary>
        ///Creates the render target that a 'snapshot' for effects will be based on, if none exists yet.
        ///</summary>
        public void TakeScreenCapture()
        {
            //Actually just change setup so that when render target is created we take a screen capture next frame
            if (_EffectRenderTargets == null)
            {
                _EffectRenderTargets = new RenderTarget2D[1];
                // This target never gets a depth or stencil buffer, unlike
                // CreateCorrectFormatRenderTarget.
                _EffectRenderTargets[0] = new RenderTarget2D(_Engine.GraphicsDevice, Width, Height, false, SurfaceFormat.Color, DepthFormat.None, 4, RenderTargetUsage.PreserveContents);
                _TakeScreenCapture = true;
            }
        }

        protected virtual void DrawEffectsRenderTargets(SortedList<float, IMCPGameComponent> drawing)
        {
            // Read before the switch. EarlyDraw resets this to false, and it is true only if
            // something enabled it during the pass.
            bool doNotBlend = _DoNotBlendEnabled;
            if (!_RenderTargetPushed) { return; } //Render target must have not been created because an ERROR.

            //Collapse Render Target
            switch (_ZalvaTroEffectHelper.EffectID)
            {
                case ZalvaTroEffectHelper.EffectIds.Blur:
                    // Blur draws the do-not-blend objects first, then the captured texture with
                    // the blur shader at the panel origin.
                    _Engine.PopRenderStack(); //Pop the RenderTarget we pushed in Draw

                    // Undoes BeginDraw's swap: the original parent scaler goes back and the
                    // temporary one is disposed. When no swap happened this pass, nothing changes.
                    if (_OriginalParentScaler != null)
                    {
                        PanelScaler tempPanelScaler = Panel.ParentScaler;
                        Panel.ParentScaler = _OriginalParentScaler;
                        tempPanelScaler?.Dispose();
                        _OriginalParentScaler = null;
                    }

                    BeginDrawSimple();  //Resume drawing now that the render target has been popped
                    DrawDoNotBlendObjects();
                    _Engine.DrawSpriteObject(Panel, _EffectRenderTargets[0], Vector2.Zero, null, Color.White, 0.0f, Vector2.Zero, Vector2.One, SpriteEffects.None, Depth, _ZalvaTroEffectHelper.ParsedEffects[0], false, doNotBlend, true);
                    EndDraw();
                    //NOTE: everything else in DrawLate will be blended
                    break;

                case ZalvaTroEffectHelper.EffectIds.DropShadow:
                    _Engine.PopRenderStack(); //Pop the RenderTarget we pushed in Draw

                    if (_OriginalParentScaler != null)
                    {
                        PanelScaler tempPanelScaler = Panel.ParentScaler;
                        Panel.ParentScaler = _OriginalParentScaler;
                        tempPanelScaler?.Dispose();
                        _OriginalParentScaler = null;
                    }

                    // Clipping is off while the shadow draws, so the offset copy is not cut at the
                    // region bounds; the saved value comes back right after.
                    var tempClipToRegion = ClipToRegion;
                    ClipToRegion = false;

                    BeginDrawSimple();  //Resume drawing now that the render target has been popped

                    //NOTE: Mimic the behavior of drawing the control's with dropshadow drawn underneath the SPU, but this will actually cover their content.
                    if (BackgroundColor.A != 0)
                    {
                        // With a visible background, the shadow call passes the starting size
                        // enlarged by the offset, for example 205 and 105 for 200×100 with offset
                        // (5,5). The other branch passes unit scale.
                        _Engine.DrawSpriteObject(Panel, _EffectRenderTargets[0], _ZalvaTroEffectHelper.DropShadowOffset, null, _ZalvaTroEffectHelper.DropShadowColor, 0.0f, Vector2.Zero, _StartingWidth + _ZalvaTroEffectHelper.DropShadowOffset.X, _StartingHeight + _ZalvaTroEffectHelper.DropShadowOffset.Y, SpriteEffects.None, Depth + 0.01f, _ZalvaTroEffectHelper.ParsedEffects[0], false, doNotBlend, true);
                    }
                    else
                    {
                        _Engine.DrawSpriteObject(Panel, _EffectRenderTargets[0], _ZalvaTroEffectHelper.DropShadowOffset, null, _ZalvaTroEffectHelper.DropShadowColor, 0.0f, Vector2.Zero, Vector2.One, SpriteEffects.None, Depth + 0.01f, _ZalvaTroEffectHelper.ParsedEffects[0], false, doNotBlend, true);
                    }
                    EndDraw();

                    ClipToRegion = tempClipToRegion;

                    //Draw Child content to the screen with its full opacity
                    BeginDrawSimple();
                    DrawDoNotBlendObjects();
                    _Engine.DrawSpriteObject(Panel, _EffectRenderTargets[0], Vector2.Zero, null, Color.White, 0.0f, Vector2.Zero, Vector2.One, SpriteEffects.None, Depth, null, doNotBlend, false, true);
                    EndDraw();
                    break;

                default:
                    // Rounded-only regions and other effect ids composite like Blur, using
                    // whatever ParsedEffects[0] holds.
                    _Engine.PopRenderStack(); //Pop the RenderTarget we pushed in Draw

                    if (_OriginalParentScaler != null)
                    {
                        PanelScaler tempPanelScaler = Panel.ParentScaler;
                        Panel.ParentScaler = _OriginalParentScaler;
                        tempPanelScaler?.Dispose();
                        _OriginalParentScaler = null;
                    }

                    BeginDrawSimple();  //Resume drawing now that the render target has been popped

                    DrawDoNotBlendObjects();
                    _Engine.DrawSpriteObject(Panel, _EffectRenderTargets[0], Vector2.Zero, null, Color.White, 0.0f, Vector2.Zero, Vector2.One, SpriteEffects.None, Depth, _ZalvaTroEffectHelper.ParsedEffects[0], false, doNotBlend, true);
                    EndDraw();
                    break;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // The per-frame hook runs before the base update.
            UpdateHandler?.Invoke();
            base.Update(gameTime);
        }
    }
}
