using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RENRORIX.Contracts;

#nullable enable

namespace RENRORIX.Component
{
    /// <summary>
    /// I don't need to update render information on screen resolution change. Smaller screens don't generally need to render images as large as these panels, so just
    /// keeping this information through the lifetime of the screen should be OK.
    /// </summary>
    public class ImagePanelRenderInformation
    {
        /// <summary>
        /// Handlers receive the new instance; the properties have private setters, so a change
        /// means building a new object.
        /// </summary>
        public delegate void OnLastKnownRenderInformationChanged(ImagePanelRenderInformation newInfo);

        // Describes the area on the user's screen that this ImagePanel instance occupies.
        public Vector2 RenderPosition { get; private set; }
        public int RenderWidth { get; private set; }
        public int RenderHeight { get; private set; }

        // This describes how much the images should be scaled so they fill the render area.
        public float RenderScale { get; private set; }


        public ImagePanelRenderInformation(Vector2 position, int width, int height, Vector2 scale)
        {
            this.RenderPosition = position;
            this.RenderWidth = width;
            this.RenderHeight = height;

            // Uses the smaller of the two axis scales so the image fits inside the area on both
            // axes without distortion, e.g. scale (2.0, 1.5) gives 1.5.
            this.RenderScale = scale.X < scale.Y ? scale.X : scale.Y;

            // A zero or negative axis scale is replaced with 0.1, so RenderScale is always
            // positive after construction.
            if(this.RenderScale <= 0)
            {
                // I don't want to see any crashes because of zero or negative scales.
                this.RenderScale = 0.1f;
            }
        }
    }
}
