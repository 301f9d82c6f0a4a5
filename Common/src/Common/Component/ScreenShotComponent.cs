/*
 * Shows a capture of the parent screen's area. It asks the engine for a screen capture, waits for
 * the engine's capture flag to clear, then draws the engine's capture texture scaled to the
 * parent's size. The constructor sets up the engine's default effect and starts a capture at once,
 * and TakeScreenShot can start another. _Done turns true when a capture completes. ClearScreenShot
 * and Dispose also clear the engine's shared capture texture.
 */
using System;
using RENRORIX;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Common.Component
{
    public class ScreenShotComponent : ScreenComponent
    {
        protected bool _TakingScreenShot = false;
        protected Effect _ScreenCapEffect;
        protected Texture2D _ScreenCapTexture2D;
        protected Rectangle _ScreenCapSourceTextureRectangle;

        protected DateTime StartCaptureTime = DateTime.UtcNow;

        public ScreenShotComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(parentScreen, contentManager, panel)
        {
            _ScreenCapEffect = _Engine.DefaultEffects;
            // Effect is a reference type, so choosing the technique and setting parameters here
            // changes the engine's DefaultEffects object itself.
            _ScreenCapEffect.CurrentTechnique = _ScreenCapEffect.Techniques["ScreenCap"];
            _ScreenCapEffect.Parameters["EyePosition"].SetValue(Vector3.One);
            _ScreenCapEffect.Parameters["DiffuseColor"].SetValue(Vector4.One);
            _ScreenCapEffect.Parameters["FogColor"].SetValue(Vector3.One);
            this.TakeScreenShot();
        }

        /// <summary>
        /// Set the caller to get back the update on when the screen shot was taken.
        /// </summary>
        public void TakeScreenShot()
        {
            _Engine.SetScreenCaptureFlag();
            _TakingScreenShot = true;
            _ScreenCapTexture2D = null;
            _Done = false;

            // The parent's scissor rectangle is the part of the capture that gets drawn. Without
            // one, the previous rectangle and scale stay in place.
            Rectangle? sourceRect = _Engine.GetGamescreenScissorRect(Parent);
            if (sourceRect.HasValue)
            {
                _ScreenCapSourceTextureRectangle.X = sourceRect.Value.X;
                _ScreenCapSourceTextureRectangle.Y = sourceRect.Value.Y;
                _ScreenCapSourceTextureRectangle.Width = sourceRect.Value.Width;
                _ScreenCapSourceTextureRectangle.Height = sourceRect.Value.Height;
                // Scale stretches that region to the parent's size. For example, a parent 1920
                // wide with a 960-wide region gives an X scale of 2.
                this.Scale = new Vector2((float)Parent.Width / (float)_ScreenCapSourceTextureRectangle.Width,
                                        (float)Parent.Height / (float)_ScreenCapSourceTextureRectangle.Height);
            }

        }

        public void ClearScreenShot()
        {
            _ScreenCapTexture2D = null;
            _Engine.ClearScreenCapTexture();
        }


        public override void Update(GameTime gameTime)
        {

            if (_ScreenCapTexture2D == null)
            {
                Texture2D temp = _Engine.ScreenCapTexture;
            }


            // The texture is read from the engine again every frame, so whatever the engine holds
            // is drawn, even after ClearScreenShot.
            _ScreenCapTexture2D = _Engine.ScreenCapTexture;


            // A capture counts as finished once the engine reports that its capture flag is
            // cleared.
            if (_TakingScreenShot && _Engine.GetScreenCaptureFlag() == false)
            {


                _ScreenCapTexture2D = _Engine.ScreenCapTexture;

                _TakingScreenShot = false;
                _Done = true;
            }
            base.Update(gameTime);

        }



        public override void Draw()
        {
            if (_ScreenCapTexture2D != null)
            {

                this._Engine.DrawSpriteObject(this.Panel, _ScreenCapTexture2D, Vector2.Zero, _ScreenCapSourceTextureRectangle, ScreenComponentColor, Rotation, Vector2.Zero, Scale, SpriteEffects.None, .3f, _ScreenCapEffect);

            }
                    
        }


        public override void Dispose()
        {
            _TakingScreenShot = false;
            _ScreenCapTexture2D = null;
            _Engine.ClearScreenCapTexture();
            base.Dispose();
        }

        public override void SignalTicketOfItemReset()
        {
        }
    }
}
