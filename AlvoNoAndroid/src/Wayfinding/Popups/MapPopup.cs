/*
 * Lends a RegionComponent to a floor map as a popup and later gives it back to the parent it
 * started with. The constructor records that parent. AttachToFloor moves the region onto a
 * FloorComponent with fixed depth and clipping settings, and SetPosition places it relative to a
 * point on that floor. RestoreRegion, also run by Dispose, hides the region and returns it. The
 * _RegionRestored flag ties these together so the region is returned only after an attach, and
 * only once per attach.
 */
using RENRORIX;
using Common.Component;
using ZalvaTro.Base;
using ZalvaTro.Download.Wayfinding;
using Microsoft.Xna.Framework;
using System;

namespace AlvoNo.Wayfinding.Popups
{
    internal class MapPopup : IDisposable
    {
        #region Variables

        /// <summary>
        /// Parent the region had when this wrapper was built; RestoreRegion hands the region back
        /// to it and makes it the parent scaler again.
        /// </summary>
        private readonly GameScreen _OriginalParent;
        private bool _Disposed;

        #endregion Variables

        #region Properties

        public RegionComponent Region { get; }
        public bool Visible
        {
            get { return Region.Visible; }
            set { Region.Visible = value; }
        }

        #endregion Properties

        #region Constructors

        public MapPopup(RegionComponent region)
        {
            if (null == region)
            {
                throw new ArgumentNullException(nameof(region));
            }

            Region = region;
            _OriginalParent = region.Parent;
        }

        #endregion Constructors

        #region Methods

        public void AttachToFloor(FloorComponent floor)
        {
            if (null == floor)
            {
                throw new ArgumentNullException(nameof(floor));
            }

            if (Region.Parent == floor)
            {
                return;
            }

            // Cleared so the next RestoreRegion moves the region back; the flag starts true, so a
            // popup that was never attached is not moved.
            _RegionRestored = false;
            Region.AddComponent(floor);
            Region.ParentScaler = floor;
            Region.Origin = Vector2.Zero;
            Region.Depth = 0.96f;
            Region.ClipToRegion = true;
            Region.UseClipRegionEarlyAndLate = true;
        }

        public void SetPosition(PointD position, PopupAlignment alignment, PointD offset)
        {
            // Region.Parent must be a FloorComponent here, as set up by AttachToFloor, or the cast
            // throws.
            PointD absolutePosition = ((FloorComponent) Region.Parent).ConvertToRenderPosition(position);
            PointD alignmentDelta = ComputeAlignmentDelta(absolutePosition, alignment, offset);
            var newPosition = new Vector2((float) (absolutePosition.X + alignmentDelta.X),
                (float) (absolutePosition.Y + alignmentDelta.Y));

            Region.Position = newPosition;
        }

        public void RestoreRegion()
        {
            // A region that is already disposed is left as it is.
            if (_RegionRestored || Region.IsDisposed)
            {
                return;
            }

            Region.Visible = false;
            Region.AddComponent(_OriginalParent);
            Region.ParentScaler = _OriginalParent;
            _RegionRestored = true;
        }

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the first call does any work; with disposing true it returns the region to its
        /// original parent.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_Disposed)
            {
                return;
            }

            if (disposing)
            {
                RestoreRegion();
            }

            _Disposed = true;
        }

        #endregion Dispose

        #region Privates

        private PointD ComputeAlignmentDelta(PointD position, PopupAlignment alignment, PointD offset)
        {
            // Alignment is worked out from the parent's size, the popup's own size and the offset.
            PopupAlignmentDelta alignmentDelta = new PopupAlignmentDelta(alignment, 
                new SizeD(Region.Parent.Width, Region.Parent.Height))
            {
                Offset = offset,
                PopupSize = new SizeD(Region.Width, Region.Height)
            };

            PointD temp = new PointD(position.X, position.Y);
            return alignmentDelta.Value(temp);
        }

        #endregion Privates
        #endregion Methods

        /// <summary>
        /// Starts true because nothing needs restoring until AttachToFloor runs.
        /// </summary>
        private bool _RegionRestored = true;
    }
}
