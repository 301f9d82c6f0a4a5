using Microsoft.Xna.Framework;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// How a zoom, pan or rotate command is animated: whether it animates, over how many
    /// milliseconds and with which easing.
    /// </summary>
    public class ZoomAnimationData
    {
        public bool Animated { get; private set; }
        public int Duration { get; private set; }
        public AnimationTypes Easing { get; private set; }

        public ZoomAnimationData(bool animated, int duration, AnimationTypes easing)
        {
            Animated = animated;
            Duration = duration;
            Easing = easing;
        }

        /// <summary>
        /// Replaces the duration, e.g. with a default when the command gave none.
        /// </summary>
        public void AdjustDuration(int duration)
        {
            Duration = duration;
        }
    }

    /// <summary>
    /// Payload of a PanTo command.
    /// </summary>
    public class PositionAndFloorData
    {
        public Point Position { get; private set; }
        public int Floor { get; private set; }

        public PositionAndFloorData(int x, int y, int floor)
        {
            Position = new Point(x, y);
            Floor = floor;
        }
    }

    /// <summary>
    /// Payload of the zoom-to-point commands.
    /// </summary>
    public class ScaledPositionAndFloorData
    {
        public float Scale { get; private set; }
        public Point Position { get; private set; }
        public int Floor { get; private set; }

        public ScaledPositionAndFloorData(float scale, int x, int y, int floor)
        {
            Scale = scale;
            Position = new Point(x, y);
            Floor = floor;
        }
    }

    /// <summary>
    /// Payload of the breadcrumb zoom command.
    /// </summary>
    public class ScaledBreadcrumbData
    {
        public float Scale { get; private set; }
        public int BreadcrumbIndex { get; private set; }

        public ScaledBreadcrumbData(float scale, int breadcrumbIndex)
        {
            Scale = scale;
            BreadcrumbIndex = breadcrumbIndex;
        }
    }

    /// <summary>
    /// Payload of a ZoomToRect command: the corners (x1,y1) and (x2,y2) on a floor.
    /// </summary>
    public class RectangleAndFloorData
    {
        public Point Position { get; private set; }
        public Point BottomRight { get; private set; }
        public int Floor { get; private set; }

        public RectangleAndFloorData(int x1, int y1, int x2, int y2, int floor)
        {
            Position = new Point(x1, y1);
            BottomRight = new Point(x2, y2);
            Floor = floor;
        }
    }
}
