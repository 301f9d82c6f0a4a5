/*
 * Draws one straight leg of a route by laying a strip texture along the segment's direction, in
 * pieces no wider than the texture. Changing Position, Length, Rotation, Origin, Texture or
 * PreviousSegment marks the pieces stale. Reading SubSegments in Draw rebuilds the pieces and then
 * trims them to VisibleLength. With a previous segment set, the rebuild continues that segment's
 * texture pattern where it stopped, pulls this segment's start back along its direction and
 * lengthens the previous segment's last piece to cover the joint. That lengthening acts on pieces
 * the previous segment has already built, and a later rebuild of that segment discards it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Component;
using Common.Engine;
using CommonShared;
using AlvoNo.Wayfinding.Routing.Textures;
using RENRORIX;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AlvoNo.Wayfinding.Routing
{
    public class RouteSegmentComponent : RouteComponent
    {
        #region Variables

        /// <summary>
        /// Pieces of the segment in drawing order; the list is reused and cleared on every rebuild.
        /// </summary>
        private readonly List<RouteSubsegment> _SubSegments = new List<RouteSubsegment>();

        private RouteSegmentComponent _PreviousSegment;
        private float _Length;
        private float _VisibleLength;
        /// <summary>
        /// Length plus the joint overlap actually covered by the pieces; kept in step when
        /// AdjustLastSubSegment grows or trims the last piece.
        /// </summary>
        private float _ActualVisibleLength;
        private bool _NeedToCalculateDirection = true;
        private bool _NeedToCalculateSubsegments = true;
        private bool _NeedToCalculateVisibleLength = true;
        private Vector2 _Direction;
        private Texture2D _Texture;
        /// <summary>
        /// Texture x at which this segment's last piece ended; the next segment starts its first
        /// piece there so the pattern continues.
        /// </summary>
        private float _RightMostOfLastSegmentDrawn;

        #endregion Variables

        #region Properties

        public RouteSegmentComponent PreviousSegment
        {
            get { return _PreviousSegment; }
            set
            {
                _PreviousSegment = value;
                _NeedToCalculateSubsegments = true;
            }
        }

        public override Vector2 Position
        {
            get { return _Position; }
            set
            {
                if (value != _Position)
                {
                    _Position = value;
                    _NeedToCalculateSubsegments = true;
                }
            }
        }

        public float Length
        {
            get { return _Length; }
            set
            {
                if (value != _Length)
                {
                    _Length = value;
                    _NeedToCalculateSubsegments = true;
                }
            }
        }

        public float VisibleLength
        {
            get { return _VisibleLength; }
            set
            {
                if (value != _VisibleLength)
                {
                    _VisibleLength = value;
                    _NeedToCalculateVisibleLength = true;
                }
            }
        }

        public override float Rotation
        {
            get { return _Rotation; }
            set
            {
                if (value != _Rotation)
                {
                    _Rotation = value;
                    _NeedToCalculateDirection = true;
                    _NeedToCalculateSubsegments = true;
                }
            }
        }

        /// <summary>
        /// Unit vector for Rotation in radians, cached until Rotation changes: 0 gives (1, 0) and
        /// π/2 gives about (0, 1).
        /// </summary>
        public Vector2 Direction
        {
            get
            {
                if (_NeedToCalculateDirection)
                {
                    _NeedToCalculateDirection = false;
                    _Direction = new Vector2((float)Math.Cos(_Rotation), (float)Math.Sin(_Rotation));
                    _Direction.Normalize();
                }

                return _Direction;
            }
        }

        public override Vector2 Origin
        {
            get { return _Origin; }
            set
            {
                if (value != _Origin)
                {
                    _Origin = value;
                    _NeedToCalculateSubsegments = true;
                }
            }
        }

        public override Texture2D Texture
        {
            get { return _Texture; }
            protected set
            {
                if (value != _Texture)
                {
                    _Texture = value;

                    if (null != _Texture)
                    {
                        Width = _Texture.Width;
                        Height = _Texture.Height;
                    }
                    else
                    {
                        Width = 0;
                        Height = 0;
                    }

                    // An origin at the left edge, halfway down, centers each piece across the
                    // segment line.
                    Origin = new Vector2(0, Height/2f);
                    _NeedToCalculateSubsegments = true;
                }
            }
        }

        public float RouteLegStartDistance { get; set; }

        public bool IsEgress { get; set; }

        private List<RouteSubsegment> SubSegments
        {
            get
            {
                // Pieces are rebuilt before visibility because a rebuild makes fresh, hidden
                // pieces and asks for the visible trim again.
                if (_NeedToCalculateSubsegments)
                {
                    RecalculateSubSegments();
                }

                if (_NeedToCalculateVisibleLength)
                {
                    RecalculateVisibleSegments();
                }

                return _SubSegments;
            }
        }

        #endregion Properties

        #region Constructors

        public RouteSegmentComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(parentScreen, contentManager, panel)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        ///     Called by a routes route segments to adjust their length so that they can connected seamlessly to
        ///     other route segments both visually and interactively.
        /// </summary>
        public void AdjustLastSubSegment(float distanceForward)
        {
            // A zero distance, or a segment without pieces, changes nothing.
            if (distanceForward != 0 && _SubSegments.Any())
            {
                var last = _SubSegments[_SubSegments.Count - 1];
                float textureWidth = Texture.Width;
                _NeedToCalculateVisibleLength = true;

                if (distanceForward > 0)
                {
                    // Growing only happens while the last piece still fits in the texture: with a
                    // 32-pixel texture, a piece ending at 30 and a distance of 4, nothing grows.
                    if (last.SourceRect.Right + distanceForward <= textureWidth)
                    {
                        _ActualVisibleLength += distanceForward;
                        last.LengthToDraw += distanceForward;
                        last.SourceRect.Width = last.LengthToDraw;
                    }
                }
                else
                {
                    // Shrinking past the piece's left edge drops the whole piece: a piece ending
                    // at 3 with a distance of -4 is removed, while one ending at 10 is shortened
                    // by 4.
                    if (last.SourceRect.Right + distanceForward < 0)
                    {
                        _ActualVisibleLength -= last.SourceRect.Right;
                        _SubSegments.RemoveAt(_SubSegments.Count - 1);
                    }
                    else
                    {
                        _ActualVisibleLength += distanceForward;
                        last.LengthToDraw += distanceForward;
                        last.SourceRect.Width = last.LengthToDraw;
                    }
                }
            }
        }

        public void RecalculateSubSegments()
        {
            // New pieces start hidden, so the visible trim must run after every rebuild.
            _NeedToCalculateSubsegments = false;
            _NeedToCalculateVisibleLength = true;

            _SubSegments.Clear();

            // Without a texture the list stays empty and nothing is drawn.
            if (Texture != null)
            {
                // Make sure the route segments are drawn to match up.  The initial end and
                // start points of the segments must interact in order to accomlish this.
                var startPosition = Position;
                float segXStart = 0;
                float pathAdjustment = 0;
                if (PreviousSegment != null)
                {
                    // The previous segment's end point is used only if it lies inside this
                    // texture's width; otherwise the pattern restarts at 0.
                    if (PreviousSegment._RightMostOfLastSegmentDrawn < Texture.Width)
                    {
                        segXStart = PreviousSegment._RightMostOfLastSegmentDrawn;
                    }

                    var rot = Vector2.Dot(PreviousSegment.Direction, Direction);
                    // sign equals 1 minus the absolute dot product: 0 for a straight or reversed
                    // join, 1 for a right angle. With an 8-pixel-high texture, a right angle gives
                    // an adjustment of 4, a 45° turn about 1.17 and a straight join 0.
                    var sign = Math.Sign(rot) >= 0 ? 1 - rot : 1 + rot;

                    pathAdjustment = (Texture.Height/2f)*sign;
                    startPosition = Position + (Direction*-pathAdjustment);

                    // Length adjustment
                    PreviousSegment.AdjustLastSubSegment(pathAdjustment);
                    
                    // Recall that the start point if drawn from the middle of the texture so the entire texture
                    // will never be draw.  Instead the bottom (and top) corner of the texture will be drawn.  As
                    // a result, the two sub segments don't line up visibly.  Adding a small value to the length
                    // is never visible does allow for this to be accomplished
                    pathAdjustment += 0.25f;
                }

                // Pieces cover the length plus the joint overlap: Length 100 after a right-angle
                // turn with an 8-pixel texture gives 100 + 4 + 0.25 = 104.25.
                _ActualVisibleLength = Length + pathAdjustment;
                var remainingLength = _ActualVisibleLength;
                var subsegmentStart = startPosition;

                // When the total is zero or negative no piece is made, and
                // _RightMostOfLastSegmentDrawn keeps its old value.
                while (remainingLength > 0)
                {
                    var subSeg = new RouteSubsegment();
                    subSeg.Position = subsegmentStart;
                    // Each piece runs from segXStart to the texture's end, or less for the final
                    // remainder. With a 32-pixel texture, segXStart 20 and 50 to cover, the pieces
                    // are 12, 32 and 6, leaving 6 as the next segment's start.
                    subSeg.LengthToDraw = remainingLength < Texture.Width
                        ? remainingLength
                        : Texture.Width - segXStart;
                    if (subSeg.LengthToDraw + segXStart > Texture.Width)
                    {
                        subSeg.LengthToDraw = Texture.Width - segXStart;
                    }
                    subSeg.SourceRect = new RectangleF(segXStart, 0, subSeg.LengthToDraw, Texture.Height);

                    _SubSegments.Add(subSeg);

                    remainingLength -= subSeg.LengthToDraw;

                    if (remainingLength <= 0)
                    {
                        _RightMostOfLastSegmentDrawn = segXStart + subSeg.LengthToDraw;
                    }
                    else
                    {
                        // The next piece starts at the distance already covered from the adjusted
                        // start, and begins again at texture x 0.
                        subsegmentStart = startPosition + Direction*(_ActualVisibleLength - remainingLength);
                        segXStart = 0;
                    }
                }
            }
        }

        public void RecalculateVisibleSegments()
        {
            _NeedToCalculateVisibleLength = false;

            // With no pieces, or no positive VisibleLength, nothing changes, so freshly built
            // pieces stay hidden.
            if (_SubSegments.Any() && VisibleLength > 0)
            {
                // A VisibleLength equal to Length counts as fully visible, which includes the
                // joint overlap.
                var length = VisibleLength.Equals(Length) ? _ActualVisibleLength : VisibleLength;

                // Widths are handed out in order and the remaining pieces are hidden: pieces of
                // 12, 32 and 6 with 20 visible get widths 12 and 8, and the third is hidden.
                // LengthToDraw is left intact, so a larger VisibleLength later restores the full
                // widths.
                foreach (var subseg in _SubSegments)
                {
                    if (length > 0)
                    {
                        var width = subseg.LengthToDraw > length ? length : subseg.LengthToDraw;
                        subseg.SourceRect.Width = width;
                        length -= width;
                        subseg.Visible = true;
                    }
                    else
                    {
                        subseg.Visible = false;
                    }
                }
            }
        }

        public void UpdateTexture(RoutePathAppearance appearance, float width)
        {
            // The old texture is cleared first, so a null appearance leaves the segment with no
            // new texture.
            if (null != Texture)
            {
                ClearTexture();
            }

            if (null == appearance)
            {
                return;
            }

            var info = new PathTextureInfo(appearance, width);
            // RouteTextureFactory picks a factory for the PathTextureInfo and may return null;
            // assigning Texture resizes the segment and marks its pieces stale.
            Texture = RouteTextureFactory.CreateTexture(_Engine.GraphicsDevice, info);
        }

        public override void Draw()
        {
            // Reading SubSegments brings stale pieces up to date; each visible piece draws its
            // texture slice with the segment's rotation and origin.
            foreach (var segment in SubSegments)
            {
                if (segment.Visible)
                {
                    RENRORIXGameEngine.DrawSpriteObject(Panel, Texture, segment.Position, segment.SourceRect, Color.White,
                        Rotation, Origin, new Vector2(1, 1), SpriteEffects.None, Depth, null, false, false, true, null);
                }
            }
            base.Draw();
        }

        #endregion Methods

        #region Classes

        /// <summary>
        /// A class, so AdjustLastSubSegment and RecalculateVisibleSegments change the listed pieces
        /// in place.
        /// </summary>
        private class RouteSubsegment
        {
            #region Variables

            public bool Visible;
            public Vector2 Position;
            public float LengthToDraw;
            public RectangleF SourceRect;

            #endregion Variables
        }

        #endregion Classes
    }
}
