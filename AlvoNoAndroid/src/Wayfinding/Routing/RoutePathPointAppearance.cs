/*
 * Describes the marker drawn at route points and elbows: shape, size, frame color and thickness, a
 * fill color held by the base class, and whether that fill follows the route path color. It is
 * created empty or copied from a content point appearance. Equality, hashing and cloning all cover
 * its five own fields.
 */
using System;
using System.Drawing;
using ContentManager.DataModel.Wayfinding;
using Newtonsoft.Json;
using RENRORIX.RENRORIXDownload;
using ContentManager.Util;

namespace AlvoNo.Wayfinding.Routing
{
    public class RoutePathPointAppearance : RouteComponentAppearance
    {
        public MarkerShape Shape { get; set; }
        /// <summary>
        /// FrameColor passes through JsonColorConverter when it is read from or written to JSON.
        /// When unset it is transparent.
        /// </summary>
        [JsonConverter(typeof(JsonColorConverter))]
        public Color FrameColor { get; set; } = Color.Transparent;
        public float Size { get; set; }
        public float FrameThickness { get; set; }

        /// <summary>
        /// When true, the point shape is drawn in the color of the current route path.
        /// </summary>
        public bool UsePathColor { get; set; }

        public RoutePathPointAppearance() : this(null)
        {
        }

        /// <summary>
        /// A null source leaves every property at its default: Shape at its enum default value,
        /// zero size and frame thickness, a transparent frame, and UsePathColor false.
        /// </summary>
        public RoutePathPointAppearance(PointAppearance cmdPointAppearance)
        {
            if (cmdPointAppearance == null)
            {
                return;
            }

            Shape = cmdPointAppearance.Shape;
            Color = cmdPointAppearance.Color;
            FrameColor = cmdPointAppearance.FrameColor;
            Size = cmdPointAppearance.Size;
            FrameThickness = cmdPointAppearance.FrameThickness;
            // ColorIsPathColor maps to UsePathColor, which RoutePathPointComponent.UpdateTexture
            // reads to decide whether to tint the marker.
            UsePathColor = cmdPointAppearance.ColorIsPathColor;
        }

        public override bool Equals(object obj)
        {
            var other = obj as RoutePathPointAppearance;
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (Shape != other.Shape)
            {
                return false;
            }
            // float Equals treats two NaN values as equal, unlike the == operator.
            if (!Size.Equals(other.Size))
            {
                return false;
            }
            if (!FrameThickness.Equals(other.FrameThickness))
            {
                return false;
            }
            if (FrameColor != other.FrameColor)
            {
                return false;
            }
            if (UsePathColor != other.UsePathColor)
            {
                return false;
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            int baseHash = base.GetHashCode();
            int selfHash = HashHelper.GetHashCode(Shape, Size, FrameThickness, FrameColor, UsePathColor);
            return HashHelper.GetHashCode(baseHash, selfHash);
        }

        /// <summary>
        /// Copies the base Color along with the five own fields into a new instance.
        /// </summary>
        public override object Clone()
        {
            return new RoutePathPointAppearance
            {
                Color = Color,
                Shape = Shape,
                Size = Size,
                FrameThickness = FrameThickness,
                FrameColor = FrameColor,
                UsePathColor = UsePathColor
            };
        }
    }
}
