/*
 * Draws one route point marker and reports taps on it. UpdateTexture rebuilds the marker texture
 * from a point appearance, tinting it with the path color when the appearance asks for that. Draw
 * renders that texture before the base drawing. A tap on a visible marker writes its breadcrumb
 * index into the feature set and then raises PathPointPressed.
 */
using System;
using System.Drawing;
using AlvoNo.Wayfinding.Routing.Textures;
using ZalvaTro.Download.Wayfinding;
using ContentManager.DataModel.Wayfinding;
using RENRORIX;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace AlvoNo.Wayfinding.Routing
{
    public class RoutePathPointComponent : RouteComponent
    {
        public RoutePointFeatureSet FeatureSet { get; }
        public int? BreadcrumbIndex { get; set; }
        public TimeSpan? TimeToNextBreadcrumb { get; set; }

        /// <summary>
        /// This is a public delegate field rather than an event, so any holder can replace or clear
        /// it. Dispose sets it to null.
        /// </summary>
        public EventHandler<WayfindingEventArgs> PathPointPressed;

        public RoutePathPointComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, RoutePointFeatureSet featureSet)
            : base(parentScreen, contentManager, panel)
        {
            if (featureSet == null)
            {
                throw new ArgumentNullException(nameof(featureSet));
            }

            FeatureSet = featureSet;
            // ScaleFactor multiplies the frame thickness in UpdateTexture.
            ScaleFactor = 4;

            OnTouchGesture += OnPathPointTouched;
        }

        public void UpdateTexture(RoutePathPointAppearance appearance, System.Drawing.Color pathColor)
        {
            // The old texture is cleared first, so a null appearance or a None shape leaves the
            // marker with no texture.
            if (Texture != null)
            {
                ClearTexture();
            }

            if (appearance == null || appearance.Shape == MarkerShape.None)
            {
                return;
            }

            var textureInfo = new ShapeTextureInfo(appearance);
            if (appearance.UsePathColor)
            {
                textureInfo.SetColor(pathColor);
            }
            // Width and height are scaled by UpScale and truncated: a width of 10 with UpScale.X
            // of 1.25 gives 12. The frame thickness is multiplied by ScaleFactor instead, so 2
            // becomes 8.
            textureInfo.Width = ((int)(textureInfo.Width * UpScale.X));
            textureInfo.Height = ((int)(textureInfo.Height * UpScale.Y));
            textureInfo.FrameThickness = (int)(textureInfo.FrameThickness * ScaleFactor);
            
            Texture = RouteTextureFactory.CreateTexture(_Engine.GraphicsDevice, textureInfo);
        }

        public override void Draw()
        {
            RENRORIXGameEngine.DrawSpriteObject(Panel, Texture, Position, null, Microsoft.Xna.Framework.Color.White, Rotation, Origin, DownScale, SpriteEffects.None, Depth, null, false, false, true, null);
            base.Draw();
        }

        public override void Dispose()
        {
            PathPointPressed = null;
            base.Dispose();
        }
        
        private void OnPathPointTouched(GestureSample sample, ref bool handled)
        {
            if (!Visible || sample.GestureType != GestureType.Tap)
            {
                return;
            }
            if (BreadcrumbIndex.HasValue)
            {
                // Written only when an index is set. The nullable's text is its plain number, such
                // as "3".
                FeatureSet.SetFieldValue("BreadcrumbIndex", BreadcrumbIndex.ToString());
            }
            PathPointPressed?.Invoke(this, new WayfindingEventArgs(FeatureSet.TextResolver));
            // The tap stays marked as unhandled after the handler runs.
            handled = false;
        }
    }
}
