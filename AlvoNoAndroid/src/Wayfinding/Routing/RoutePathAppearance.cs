/*
 * Describes how a route line is drawn, adding a dash style and a thickness to the base color.
 * Equality checks these two fields before deferring to the base. The hash combines the base hash
 * with a hash of the two fields.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using Newtonsoft.Json;

namespace AlvoNo.Wayfinding.Routing
{
    public class RoutePathAppearance : RouteComponentAppearance
    {
        public const float DefaultThickness = 6;

        public LineDashStyle LineStyle { get; set; } = LineDashStyle.Default;
        public float Thickness { get; set; } = DefaultThickness;

        public override bool Equals(object obj)
        {
            var other = obj as RoutePathAppearance;
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (LineStyle != other.LineStyle)
            {
                return false;
            }

            // float Equals treats two NaN thicknesses as equal, unlike ==.
            if (!Thickness.Equals(other.Thickness))
            {
                return false;
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            int baseHash = base.GetHashCode();
            int selfHash = HashHelper.GetHashCode(LineStyle, Thickness);
            return HashHelper.GetHashCode(baseHash, selfHash);
        }

        /// <summary>
        /// The resolver clones defaults through this method, so changing a clone's color leaves the
        /// shared default unchanged.
        /// </summary>
        public override object Clone()
        {
            return new RoutePathAppearance
            {
                Color = Color,
                LineStyle = LineStyle,
                Thickness = Thickness
            };
        }
    }
}
